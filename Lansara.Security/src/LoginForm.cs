/*
 * Shows a fixed modal dialog that collects a user name and password, exposed through the UserName
 * and Password properties. OK and Cancel set the form's DialogResult, and closing with OK is
 * blocked until both fields are non-empty. New Account opens CreateAccountForm with the stored
 * account manager and the current entries; if that returns OK, its name and password replace these
 * fields and this form closes as OK, passing the same checks.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace Lansara.Security
{
	/// <summary>
	/// Summary description for LoginForm.
	/// </summary>
	class LoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button LoginOKbutton;
		private System.Windows.Forms.Button LoginCancelButton;
		private System.Windows.Forms.TextBox UserNameTextBox;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button createAccountButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Held only to pass to CreateAccountForm; this form makes no calls on it.
		/// </summary>
		private Lansara.Security.WebServices.AccountManager accountMgr;

		public string UserName
		{
			get{ return this.UserNameTextBox.Text; }
			set { this.UserNameTextBox.Text = value; }
		}

		public string Password
		{
			get{ return this.PasswordTextBox.Text; }
			set { this.PasswordTextBox.Text = value; }
		}

		public LoginForm(Lansara.Security.WebServices.AccountManager accountManager)
		{
			//
			// Required for Win Form Designer support
			//
			InitializeComponent();
			
			accountMgr = accountManager;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			LoginOKbutton = new Button();
			LoginCancelButton = new Button();
			UserNameTextBox = new TextBox();
			PasswordTextBox = new TextBox();
			label1 = new Label();
			label2 = new Label();
			createAccountButton = new Button();
			SuspendLayout();
			LoginOKbutton.DialogResult = DialogResult.OK;
			LoginOKbutton.Location = new Point(328, 8);
			LoginOKbutton.Name = "LoginOKbutton";
			LoginOKbutton.Size = new Size(96, 23);
			LoginOKbutton.TabIndex = 0;
			LoginOKbutton.Text = "OK";
			LoginCancelButton.DialogResult = DialogResult.Cancel;
			LoginCancelButton.Location = new Point(328, 40);
			LoginCancelButton.Name = "LoginCancelButton";
			LoginCancelButton.Size = new Size(96, 23);
			LoginCancelButton.TabIndex = 1;
			LoginCancelButton.Text = "Cancel";
			UserNameTextBox.Location = new Point(8, 24);
			UserNameTextBox.MaxLength = 100;
			UserNameTextBox.Name = "UserNameTextBox";
			UserNameTextBox.Size = new Size(304, 20);
			UserNameTextBox.TabIndex = 2;
			UserNameTextBox.Text = "";
			PasswordTextBox.Location = new Point(8, 72);
			PasswordTextBox.Name = "PasswordTextBox";
			PasswordTextBox.PasswordChar = '*';
			PasswordTextBox.Size = new Size(304, 20);
			PasswordTextBox.TabIndex = 3;
			PasswordTextBox.Text = "";
			label1.Location = new Point(8, 8);
			label1.Name = "label1";
			label1.Size = new Size(304, 16);
			label1.TabIndex = 4;
			label1.Text = "User Name";
			label2.Location = new Point(8, 56);
			label2.Name = "label2";
			label2.Size = new Size(304, 16);
			label2.TabIndex = 5;
			label2.Text = "Password";
			createAccountButton.Location = new Point(328, 72);
			createAccountButton.Name = "createAccountButton";
			createAccountButton.Size = new Size(96, 23);
			createAccountButton.TabIndex = 6;
			createAccountButton.Text = "&New Account";
			createAccountButton.Click += new EventHandler(CreateAccountButton_Click);
			AcceptButton = LoginOKbutton;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = LoginCancelButton;
			ClientSize = new Size(434, 111);
			Controls.AddRange(new Control[] { createAccountButton, UserNameTextBox, PasswordTextBox, label2, label1, LoginCancelButton, LoginOKbutton });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "LoginForm";
			Text = "Lansara User Login";
			Closing += new CancelEventHandler(LoginForm_Closing);
			Activated += new EventHandler(OnActivated);
			ResumeLayout(false);
		}
		#endregion

		#region create account dialog

		private void OnActivated(object sender, System.EventArgs e)
		{
			// Runs on every activation, so returning to the dialog puts the cursor back in the
			// user name box.
			UserNameTextBox.Focus();
		}

		private void CreateAccountButton_Click(Object sender, EventArgs e) 
		{
			// show the New Account dialog
			CreateAccountForm createAccount = new CreateAccountForm(accountMgr, new NetworkCredential(UserName, Password));

			// if user chooses New Account and succeeds, close this dialog and use app user name/password is set
			if (createAccount.ShowDialog() == DialogResult.OK)
			{
				this.UserName = createAccount.userNameTextBox.Text;
				this.Password = createAccount.passwordTextBox.Text;
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			// A form shown with ShowDialog is not disposed on close, so it is released here on
			// both outcomes.
			createAccount.Dispose();
     
		}

		private void LoginForm_Closing(object sender, CancelEventArgs e)
		{
			// if user chooses OK to close then do some validation on username/password
			if (DialogResult == DialogResult.OK)
			{
				// The user name is tested first, so with both fields empty only the user name
				// message appears.
				if (UserName == "")
				{	
					MessageBox.Show("The user name is invalid.", "Login Error");
					UserNameTextBox.SelectAll();
					// Cancelling keeps the dialog open so the selected text can be corrected.
					e.Cancel = true;
				}
			
				else if (Password == "")
				{
					MessageBox.Show("The password is invalid.", "Login Error");
					PasswordTextBox.SelectAll();
					e.Cancel = true;
				}

			}		
		}

		#endregion
	}
}
