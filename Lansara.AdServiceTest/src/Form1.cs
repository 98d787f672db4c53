/*
 * Runs a Windows Forms test window that shows an ad rotator beside Login and Logout buttons, all
 * wired to one login component. The ad rotator gets its service URL from the app settings and
 * shares that same login component. Each button click calls the login component and then calls
 * UpdateViewState. The login and logout completion events call UpdateViewState again, and it sets
 * the buttons from the component's Waiting and Authorized flags.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Configuration;
using System.Security.Authentication;
using System.Windows.Forms;
using Lansara.Security;

namespace Lansara.AdServiceTest
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Panel panel2;
		private Lansara.Windows.Forms.AdRotator.AdRotator adRotator1;
		private Lansara.Security.LansaraLogin login1;
		private System.Windows.Forms.Button button2;
		private System.ComponentModel.IContainer components;
	
		protected override void Dispose(bool disposing )
		{
			if (disposing)
				if (components != null)
					components.Dispose();
			
			base.Dispose(disposing);
		}

		/// <summary>
		///    Variables
		/// </summary>
		private static System.Threading.ManualResetEvent loginEvent = null;
		/// <summary>
		///    Methods
		/// </summary>
		public Form1()
		{
			InitializeComponent();
			loginEvent = new System.Threading.ManualResetEvent(false);
			// This runs after InitializeComponent because it reads login1, which is created there,
			// to set the starting button state.
			UpdateViewState();
		}

		/// <summary>
		///    Auxiliary Methods
		/// </summary>
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader settingsReader;
			
			components = new System.ComponentModel.Container();
			
			settingsReader = new System.Configuration.AppSettingsReader();
			login1 = new Lansara.Security.LansaraLogin(components);
			panel1 = new System.Windows.Forms.Panel();
			button2 = new System.Windows.Forms.Button();
			button1 = new System.Windows.Forms.Button();
			panel2 = new System.Windows.Forms.Panel();
			adRotator1 = new Lansara.Windows.Forms.AdRotator.AdRotator();
			panel1.SuspendLayout();
			panel2.SuspendLayout();
			SuspendLayout();
			                     
			login1.LogoutComplete += new System.EventHandler(Form1_LogoutComplete);
			login1.LoginComplete += new Lansara.Security.LoginEventHandler(Form1_LoginComplete);
			
			panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
				button2,
				button1});
			
			panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			panel1.Location = new System.Drawing.Point(0, 209);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(544, 64);
			panel1.TabIndex = 1;


			button2.Enabled = false;
			button2.Location = new System.Drawing.Point(152, 16);
			button2.Name = "button2";
			button2.Size = new System.Drawing.Size(120, 32);
			button2.TabIndex = 1;
			button2.Text = "Logout";
			button2.Click += new System.EventHandler(button2_Click);

			button1.Location = new System.Drawing.Point(16, 16);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(128, 32);
			button1.TabIndex = 0;
			button1.Text = "Login";
			button1.Click += new System.EventHandler(button1_Click);

			panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
				adRotator1});
				
			panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			panel2.Name = "panel2";
			panel2.Size = new System.Drawing.Size(544, 209);
			panel2.TabIndex = 2;

			
			adRotator1.AdServiceUrl = ((string)(settingsReader.GetValue("Lansara.Windows.Forms.AdRotator.Lansara.AdService.Banners", typeof(string))));
			adRotator1.LansaraLogin = login1;
			adRotator1.Dock = System.Windows.Forms.DockStyle.Fill;
			adRotator1.Name = "adRotator1";
			adRotator1.Size = new System.Drawing.Size(544, 209);
			adRotator1.TabIndex = 0;
			adRotator1.Load += new System.EventHandler(adRotator1_Load);
			
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			
			ClientSize = new System.Drawing.Size(544, 273);
			
			Controls.AddRange(new System.Windows.Forms.Control[] {
				panel2,
				panel1});
			
			Name = "Form1";
			Text = "Form1";
			
			panel1.ResumeLayout(false);
			panel2.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// Prepares controls to change view state
		/// </summary>
		private void UpdateViewState()
		{
			// While a request is pending, both buttons stay disabled until a completion handler
			// recomputes the state.
			if (login1.Waiting)
			{
				button1.Enabled = false;
				button2.Enabled = false;
			}
			else
			{
				// Exactly one button is enabled here: when Authorized is true, Login is off and
				// Logout is on.
				button1.Enabled = !login1.Authorized;
				button2.Enabled = login1.Authorized;
			}
		}

		/// <summary>
		/// Calls login manager
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			login1.LoginUser();
			// The state is refreshed right away, so a pending login disables both buttons; the
			// final state comes from Form1_LoginComplete.
			UpdateViewState();
		}

		/// <summary>
		/// Invokes logout
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			login1.LogoutUser();
			UpdateViewState();
		}

		private void Form1_LogoutComplete(object sender, System.EventArgs e)
		{
			UpdateViewState();
		}

		private void Form1_LoginComplete(object sender, LoginEventArgs e)
		{
			// show error message if authentication was rejected
			if (!login1.Authorized)
			{
				MessageBox.Show(this, "It was not possible to authenticate this user name and password at this time. \r\nPlease check if your Internet connection is functional at this time "
					+ "and\r\nthe user name and password are valid.");
			}		
			
			UpdateViewState();
		}

		private void adRotator1_Load(object sender, System.EventArgs e)
		{
		}
	}
}
