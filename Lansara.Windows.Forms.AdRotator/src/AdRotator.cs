/*
 * User control that waits for the attached LansaraLogin to report a successful login. It then
 * loads the user's banner DataSet from the banner service and shows one banner's text every five
 * seconds in a link label. ShowNext walks the Banners table in order and tallies each showing in
 * BannerPrints; when a round ends, the tallies are sent by ReportPrints and cleared. Clicking the
 * link reports a click and opens the banner's address. Each context-menu item toggles one user
 * category, sends the change and reloads. Logout stops the timer and drops the service, data and
 * menu.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Lansara.Security;
using Lansara.Windows.Forms.AdRotator.Lansara.AdService;

namespace Lansara.Windows.Forms.AdRotator
{
	/// <summary>
	/// Shows the signed-in user's banners in turn. Showings are counted in the BannerPrints table
	/// and reported after each round; a click is reported and opens the banner's address; the
	/// context menu chooses the user's categories.
	/// </summary>
	public class AdRotator : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.LinkLabel bannerLabel;
		private System.Windows.Forms.Timer rotationTimer;
		private System.Windows.Forms.ContextMenu categoriesMenu;
		/// <summary>
		/// Holds the rotation timer, so Dispose stops and releases it with the control.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private string adServiceUrl;
		private LansaraLogin login;
		private Banners service;
		private DataSet banners;
		/// <summary>
		/// Index of the Banners row ShowNext shows next; it equals the row count once a round has
		/// ended.
		/// </summary>
		private int next;
		private DataRow current;

		public AdRotator()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			bannerLabel = new System.Windows.Forms.LinkLabel();
			rotationTimer = new System.Windows.Forms.Timer(components);
			categoriesMenu = new System.Windows.Forms.ContextMenu();
			SuspendLayout();
			bannerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			bannerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
			bannerLabel.Name = "bannerLabel";
			bannerLabel.TabIndex = 0;
			bannerLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(bannerLabel_LinkClicked);
			rotationTimer.Interval = 5000;
			rotationTimer.Tick += new System.EventHandler(rotationTimer_Tick);
			ContextMenu = categoriesMenu;
			Controls.AddRange(new System.Windows.Forms.Control[] {
				bannerLabel});
			Name = "AdRotator";
			Size = new System.Drawing.Size(468, 60);
			ResumeLayout(false);
		}
		#endregion

		public string AdServiceUrl
		{
			get { return adServiceUrl; }
			set { adServiceUrl = value; }
		}

		public LansaraLogin LansaraLogin
		{
			get { return login; }
			set
			{
				// Removing with a fresh delegate works because delegates compare equal by target
				// and method, so the old login stops calling this control.
				if (login != null)
				{
					login.LoginComplete -= new LoginEventHandler(OnLoginComplete);
					login.LogoutComplete -= new EventHandler(OnLogoutComplete);
				}
				login = value;
				if (login != null)
				{
					login.LoginComplete += new LoginEventHandler(OnLoginComplete);
					login.LogoutComplete += new EventHandler(OnLogoutComplete);
				}
			}
		}

		private void OnLoginComplete(object sender, LoginEventArgs e)
		{
			if (!e.Successful)
				return;
			// A new proxy per login, so each request carries the current login's credentials.
			service = new AuthenticatedBanners(login);
			service.Url = adServiceUrl;
			service.ActivateUser();
			LoadBanners();
			rotationTimer.Start();
		}

		private void OnLogoutComplete(object sender, EventArgs e)
		{
			rotationTimer.Stop();
			service = null;
			// Counts in BannerPrints that have not been reported yet are dropped with the DataSet.
			banners = null;
			current = null;
			bannerLabel.Text = "";
			categoriesMenu.MenuItems.Clear();
		}

		/// <summary>
		/// Loads the user's banners and categories and shows the first banner.
		/// </summary>
		private void LoadBanners()
		{
			banners = service.GetUserBannersDataSet();
			next = 0;
			categoriesMenu.MenuItems.Clear();
			foreach (DataRow category in banners.Tables["UserCategories"].Rows)
			{
				MenuItem item = new MenuItem((string)category["Name"], new EventHandler(category_Click));
				item.Checked = (int)category["Selected"] == 1;
				categoriesMenu.MenuItems.Add(item);
			}
			ShowNext();
		}

		private void ShowNext()
		{
			DataTable bannerRows = banners.Tables["Banners"];
			if (bannerRows.Rows.Count == 0)
			{
				current = null;
				bannerLabel.Text = "";
				return;
			}
			// Example with 3 banners: calls show rows 0, 1 and 2. On the fourth call next is 3, so
			// the round's counts are reported and row 0 is shown again.
			if (next == bannerRows.Rows.Count)
			{
				ReportPrints();
				next = 0;
			}
			current = bannerRows.Rows[next++];
			bannerLabel.Text = (string)current["Text"];

			DataTable prints = banners.Tables["BannerPrints"];
			// BannerPrints keeps one row per BannerId: the first showing adds a row with Count 1,
			// and each later showing adds 1 to it.
			DataRow[] printed = prints.Select("BannerId = " + current["BannerId"]);
			if (printed.Length == 0)
				prints.Rows.Add(new object[] { current["BannerId"], 1 });
			else
				printed[0]["Count"] = (int)printed[0]["Count"] + 1;
		}

		private void ReportPrints()
		{
			DataSet prints = new DataSet();
			// A DataTable can belong to only one DataSet, so a copy goes into a new one for the
			// call. If the call throws, the Clear below is skipped and the counts stay.
			prints.Tables.Add(banners.Tables["BannerPrints"].Copy());
			service.ReportPrints(prints);
			banners.Tables["BannerPrints"].Clear();
		}

		private void rotationTimer_Tick(object sender, EventArgs e)
		{
			ShowNext();
		}

		private void bannerLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (current == null)
				return;
			service.ReportClick((int)current["BannerId"]);
			try
			{
				// A Win32Exception from starting the address is ignored; the click has already
				// been reported by then.
				Process.Start((string)current["NavigateUrl"]);
			}
			catch (Win32Exception)
			{
			}
		}

		/// <summary>
		/// Sends the changed choice of categories, then reloads the banners.
		/// </summary>
		private void category_Click(object sender, EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			// item.Index matches the row index because LoadBanners adds one menu item per
			// UserCategories row, in row order.
			DataRow category = banners.Tables["UserCategories"].Rows[item.Index];
			// The check mark still shows the old state at this point, so checked becomes 0 and
			// unchecked becomes 1.
			category["Selected"] = item.Checked ? 0 : 1;
			service.UpdateUserCategories(banners.GetChanges());
			// Counts are reported first because LoadBanners replaces the DataSet, which would lose
			// them.
			ReportPrints();
			LoadBanners();
		}

		/// <summary>
		/// The Banners proxy with the login's credentials on every request.
		/// </summary>
		private class AuthenticatedBanners : Banners
		{
			private LansaraLogin login;

			public AuthenticatedBanners(LansaraLogin login)
			{
				this.login = login;
			}

			protected override System.Net.WebRequest GetWebRequest(System.Uri uri)
			{
				// The proxy base calls GetWebRequest for each call, so every request passes
				// through AttachCredentials. That method adds nothing while the login is not
				// authorized.
				System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)base.GetWebRequest(uri);
				login.AttachCredentials(request);
				return request;
			}
		}
	}
}
