/*
 * Dialog that collects a user name, password, e-mail address and language number. When closed with
 * OK, it calls CreateNewLogin on the account proxy it was given, and an empty field or a service
 * error keeps it open. The name and password start out from the credential passed in, and their
 * text boxes are public so callers can read the values back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace Lansara.Security
{
	/// <summary>
	/// New Account dialog: creates the account through the account service on OK.
	/// </summary>
	class CreateAccountForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		public System.Windows.Forms.TextBox userNameTextBox;
		public System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox emailTextBox;
		private System.Windows.Forms.NumericUpDown languageUpDown;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;

		/// <summary>
		/// Proxy supplied by the caller; used only when the dialog closes with OK.
		/// </summary>
		private Lansara.Security.WebServices.AccountManager accountMgr;

		public CreateAccountForm(Lansara.Security.WebServices.AccountManager accountManager, NetworkCredential credential)
		{
			InitializeComponent();

			accountMgr = accountManager;
			userNameTextBox.Text = credential.UserName;
			passwordTextBox.Text = credential.Password;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			okButton = new Button();
			cancelButton = new Button();
			userNameTextBox = new TextBox();
			passwordTextBox = new TextBox();
			emailTextBox = new TextBox();
			languageUpDown = new NumericUpDown();
			label1 = new Label();
			label2 = new Label();
			label3 = new Label();
			label4 = new Label();
			((ISupportInitialize)languageUpDown).BeginInit();
			SuspendLayout();
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(328, 8);
			okButton.Name = "okButton";
			okButton.Size = new Size(96, 23);
			okButton.TabIndex = 4;
			okButton.Text = "OK";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(328, 40);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(96, 23);
			cancelButton.TabIndex = 5;
			cancelButton.Text = "Cancel";
			label1.Location = new Point(8, 8);
			label1.Name = "label1";
			label1.Size = new Size(304, 16);
			label1.Text = "User Name";
			userNameTextBox.Location = new Point(8, 24);
			userNameTextBox.MaxLength = 100;
			userNameTextBox.Name = "userNameTextBox";
			userNameTextBox.Size = new Size(304, 20);
			userNameTextBox.TabIndex = 0;
			label2.Location = new Point(8, 56);
			label2.Name = "label2";
			label2.Size = new Size(304, 16);
			label2.Text = "Password";
			passwordTextBox.Location = new Point(8, 72);
			passwordTextBox.MaxLength = 100;
			passwordTextBox.Name = "passwordTextBox";
			passwordTextBox.PasswordChar = '*';
			passwordTextBox.Size = new Size(304, 20);
			passwordTextBox.TabIndex = 1;
			label3.Location = new Point(8, 104);
			label3.Name = "label3";
			label3.Size = new Size(304, 16);
			label3.Text = "E-mail Address";
			emailTextBox.Location = new Point(8, 120);
			emailTextBox.MaxLength = 100;
			emailTextBox.Name = "emailTextBox";
			emailTextBox.Size = new Size(304, 20);
			emailTextBox.TabIndex = 2;
			label4.Location = new Point(8, 152);
			label4.Name = "label4";
			label4.Size = new Size(304, 16);
			label4.Text = "Preferred Language (LCID)";
			languageUpDown.Location = new Point(8, 168);
			languageUpDown.Maximum = new decimal(65535);
			languageUpDown.Name = "languageUpDown";
			languageUpDown.Size = new Size(96, 20);
			languageUpDown.TabIndex = 3;
			languageUpDown.Value = new decimal(1033);
			AcceptButton = okButton;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = cancelButton;
			ClientSize = new Size(434, 199);
			Controls.AddRange(new Control[] { userNameTextBox, passwordTextBox, emailTextBox, languageUpDown, label1, label2, label3, label4, okButton, cancelButton });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CreateAccountForm";
			Text = "Lansara New Account";
			Closing += new CancelEventHandler(CreateAccountForm_Closing);
			((ISupportInitialize)languageUpDown).EndInit();
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// On OK, refuses empty fields as LoginForm does, then creates the account; a refusal
		/// from the service is shown and the dialog stays open.
		/// </summary>
		private void CreateAccountForm_Closing(object sender, CancelEventArgs e)
		{
			// Any closing other than OK passes through without checks or a service call.
			if (DialogResult != DialogResult.OK)
				return;

			TextBox invalid = null;
			if (userNameTextBox.Text == "")
			{
				MessageBox.Show("The user name is invalid.", "New Account Error");
				invalid = userNameTextBox;
			}
			else if (passwordTextBox.Text == "")
			{
				MessageBox.Show("The password is invalid.", "New Account Error");
				invalid = passwordTextBox;
			}
			else if (emailTextBox.Text == "")
			{
				MessageBox.Show("The e-mail address is invalid.", "New Account Error");
				invalid = emailTextBox;
			}
			else
			{
				try
				{
					accountMgr.CreateNewLogin(userNameTextBox.Text, passwordTextBox.Text, (int)languageUpDown.Value, emailTextBox.Text);
					// Returning here leaves e.Cancel false, so the dialog closes with OK.
					return;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "New Account Error");
				}
			}

			if (invalid != null)
				invalid.SelectAll();
			// Reached both for an empty field and for a refused request; only the empty-field case
			// has a text box to select.
			e.Cancel = true;
		}
	}
}
