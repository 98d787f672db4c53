/*
 * Example window with Login and Logout buttons driving a LansaraLogin. The same login is given to
 * the storage control that fills the rest of the form, and a status bar sits below. The buttons
 * are enabled from the login's Waiting and Authorized flags after each button click and after each
 * completion event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lansara.Security;
using Lansara.Windows.Forms.ColdStorage;

namespace Lansara.Windows.Forms.ColdStorage.Example
{
	/// <summary>
	/// Example of the storage control: Login and Logout buttons over a LansaraLogin, the control
	/// and a status bar.
	/// </summary>
	public class StorageForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.Button logoutButton;
		private System.Windows.Forms.StatusBar statusBar1;
		private Lansara.Windows.Forms.ColdStorage.StorageAccessControl storageAccessControl1;
		private Lansara.Security.LansaraLogin login1;
		/// <summary>
		/// Also holds login1, which adds itself to this container, so Dispose disposes the login
		/// too.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public StorageForm()
		{
			InitializeComponent();
			UpdateViewState();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			login1 = new Lansara.Security.LansaraLogin(components);
			panel1 = new System.Windows.Forms.Panel();
			loginButton = new System.Windows.Forms.Button();
			logoutButton = new System.Windows.Forms.Button();
			statusBar1 = new System.Windows.Forms.StatusBar();
			storageAccessControl1 = new Lansara.Windows.Forms.ColdStorage.StorageAccessControl();
			panel1.SuspendLayout();
			SuspendLayout();

			login1.LoginComplete += new Lansara.Security.LoginEventHandler(login1_LoginComplete);
			login1.LogoutComplete += new System.EventHandler(login1_LogoutComplete);

			panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
				logoutButton,
				loginButton});
			panel1.Dock = System.Windows.Forms.DockStyle.Top;
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(776, 40);
			panel1.TabIndex = 0;

			loginButton.Location = new System.Drawing.Point(8, 8);
			loginButton.Name = "loginButton";
			loginButton.Size = new System.Drawing.Size(96, 24);
			loginButton.TabIndex = 0;
			loginButton.Text = "Login";
			loginButton.Click += new System.EventHandler(loginButton_Click);

			logoutButton.Location = new System.Drawing.Point(112, 8);
			logoutButton.Name = "logoutButton";
			logoutButton.Size = new System.Drawing.Size(96, 24);
			logoutButton.TabIndex = 1;
			logoutButton.Text = "Logout";
			logoutButton.Click += new System.EventHandler(logoutButton_Click);

			statusBar1.Name = "statusBar1";
			statusBar1.TabIndex = 2;

			storageAccessControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			storageAccessControl1.LansaraLogin = login1;
			storageAccessControl1.StatusBar = statusBar1;
			storageAccessControl1.Name = "storageAccessControl1";
			storageAccessControl1.TabIndex = 1;

			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(776, 420);
			Controls.AddRange(new System.Windows.Forms.Control[] {
				storageAccessControl1,
				statusBar1,
				panel1});
			Name = "StorageForm";
			Text = "Lansara ColdStorage";
			panel1.ResumeLayout(false);
			ResumeLayout(false);
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new StorageForm());
		}

		private void UpdateViewState()
		{
			// LoginUser returns while the login is still waiting, so right after a click both
			// buttons are off until LoginComplete arrives. A failed login then re-enables Login.
			loginButton.Enabled = !login1.Waiting && !login1.Authorized;
			logoutButton.Enabled = !login1.Waiting && login1.Authorized;
		}

		private void loginButton_Click(object sender, System.EventArgs e)
		{
			login1.LoginUser();
			UpdateViewState();
		}

		private void logoutButton_Click(object sender, System.EventArgs e)
		{
			login1.LogoutUser();
			UpdateViewState();
		}

		private void login1_LoginComplete(object sender, LoginEventArgs e)
		{
			if (!e.Successful)
				MessageBox.Show(this, "The user name and password were not accepted.", "Login");
			UpdateViewState();
		}

		private void login1_LogoutComplete(object sender, System.EventArgs e)
		{
			UpdateViewState();
		}
	}
}
