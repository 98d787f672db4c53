/*
 * Modal dialog that asks for a new name. The caller may set NewName before showing it, and Load
 * copies that value into the text box; OK copies the text back and closes with DialogResult.OK.
 * Cancel closes through CancelButton and leaves NewName at the value it had before.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// Summary description for RenameDialog.
	/// </summary>
	public class RenameDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okayButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox newNameTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds the prefilled name until OK replaces it with the text box contents.
		/// </summary>
		private string newName;

	#region private methods - generated code used within Microsoft Visual C#

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.okayButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.newNameTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// okayButton
			// 
			this.okayButton.Location = new System.Drawing.Point(224, 72);
			this.okayButton.Name = "okayButton";
			this.okayButton.TabIndex = 0;
			this.okayButton.Text = "Ok";
			this.okayButton.Click += new System.EventHandler(this.okayButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(304, 72);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "New Name";
			// 
			// newNameTextBox
			// 
			this.newNameTextBox.Location = new System.Drawing.Point(8, 32);
			this.newNameTextBox.Name = "newNameTextBox";
			this.newNameTextBox.Size = new System.Drawing.Size(368, 20);
			this.newNameTextBox.TabIndex = 3;
			this.newNameTextBox.Text = "";
			// 
			// RenameDialog
			// 
			this.AcceptButton = this.okayButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(392, 109);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.newNameTextBox,
																		  this.label1,
																		  this.cancelButton,
																		  this.okayButton});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameDialog";
			this.Text = "Rename";
			this.Load += new System.EventHandler(this.Rename_Load);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// OK has no DialogResult of its own, so setting it here both stores the name and closes
		/// the dialog.
		/// </summary>
		private void okayButton_Click(object sender, System.EventArgs e)
		{
			newName = newNameTextBox.Text;	// got new name from textbox
			DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// Runs when the form is first shown, so NewName has to be set before ShowDialog to prefill
		/// the box.
		/// </summary>
		private void Rename_Load(object sender, System.EventArgs e)
		{
			newNameTextBox.Text = newName;	// set textbox to new name
		}
	#endregion
	#region public methods
		public RenameDialog()
		{
			InitializeComponent();
			
			// Starts empty so NewName never returns null unless a caller assigns null.
			newName = "";	// initialize the new name

		}
	#endregion
		/// <summary>
		/// Read after the dialog closes with OK; set before showing it to prefill the text box.
		/// </summary>
		public string NewName {
			get { return newName; }
			set { newName = value; }
		}
	}
}
