/*
 * Dialog that asks for the URL of a storage service and starts with a localhost address in the
 * text box. When OK is clicked, the text must parse as an absolute URI with the http or https
 * scheme. Any failure is shown in a message box, and the form's DialogResult is reset to None so
 * the dialog stays open for correction. StorageServiceUrl reads and writes the text box directly,
 * so a caller can prefill it before showing and read it after OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// Summary description for SelectStorageService.
	/// </summary>
	public class SelectStorageServiceDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.TextBox storageServiceUriTextBox;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


	#region methods 
		public SelectStorageServiceDlg()
		{
			InitializeComponent();
		}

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
			this.button1 = new System.Windows.Forms.Button();
			this.storageServiceUriTextBox = new System.Windows.Forms.TextBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Name = "button1";
			this.button1.TabIndex = 0;
			// 
			// storageServiceUriTextBox
			// 
			this.storageServiceUriTextBox.CausesValidation = false;
			this.storageServiceUriTextBox.Location = new System.Drawing.Point(8, 40);
			this.storageServiceUriTextBox.Name = "storageServiceUriTextBox";
			this.storageServiceUriTextBox.Size = new System.Drawing.Size(360, 20);
			this.storageServiceUriTextBox.TabIndex = 2;
			this.storageServiceUriTextBox.Text = "http://localhost/coldstorage/service1.asmx";
			this.storageServiceUriTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.FormValidating);
			this.storageServiceUriTextBox.Validated += new System.EventHandler(this.FormValidated);
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(216, 72);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 0;
			this.OKButton.Text = "&OK";
			this.OKButton.Click += new System.EventHandler(this.OnClickOK);
			this.OKButton.Validating += new System.ComponentModel.CancelEventHandler(this.FormValidating);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(360, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Storage Service URL";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(296, 72);
			this.button2.Name = "button2";
			this.button2.TabIndex = 6;
			this.button2.Text = "Cancel";
			// 
			// SelectStorageServiceDlg
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(386, 130);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button2,
																		  this.label1,
																		  this.storageServiceUriTextBox,
																		  this.OKButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectStorageServiceDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Storage Service";
			this.Load += new System.EventHandler(this.SelectStorageServiceDlg_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region event handlers
		/// <summary>
		/// The OK button carries DialogResult.OK, so clicking it would normally close the form;
		/// this handler decides whether that result stands.
		/// </summary>
		private void OnClickOK(object sender, System.EventArgs e)
		{
			try
			{
				// The button is turned back on in both branches and in the catch, so it stays
				// disabled only while this check runs.
				OKButton.Enabled = false;

				// Check for proper URI format and syntax 
				if (storageServiceUriTextBox.Text.Length > 0)
				{
					OKButton.Enabled = true;
					// The Uri constructor throws for text that is not an absolute URI; the catch
					// below reports that message the same way as the scheme error.
					Uri u = new Uri (storageServiceUriTextBox.Text);

					// Only Http or Https schemes may be used
					if (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps)
						throw new Exception("Invalid URL. Please make sure that the URL is properly formatted and uses the http or https protocol.");
				}
				else 
					throw new Exception("Invalid URL. Please make sure that the URL is properly formatted and uses the http or https protocol.");


				// Reached only for a non-empty http or https URI.
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				// None overrides the OK result the button assigned, so the dialog stays open.
				DialogResult = DialogResult.None;
				OKButton.Enabled = true;
			}
		}
		private void FormValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		private void FormValidated(object sender, System.EventArgs e)
		{
		}
		private void SelectStorageServiceDlg_Load(object sender, System.EventArgs e)
		{
		}
		#endregion

	#endregion

	#region properties
		/// <summary>
		/// Reads and writes the text box itself, so setting it before ShowDialog prefills the
		/// field.
		/// </summary>
		public string StorageServiceUrl
		{
			get { return this.storageServiceUriTextBox.Text; }
			set { this.storageServiceUriTextBox.Text = value; }
		}
	#endregion
		}
}
