/*
 * Tests the ad service end to end through its Banners web-service proxy and the AdRotator control.
 * SignedBanners gives each test a freshly created, signed-in account and attaches its credentials
 * to every request the proxy sends. Values the service only stores are read straight from the
 * database through Query, filtered by that account's user name, so tests never see each other's
 * rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Lansara.Security;
using Lansara.Windows.Forms.AdRotator.Lansara.AdService;
using Xunit;

namespace Lansara.Tests
{
	public class AdServiceTests
	{
		/// <summary>
		/// The Banners proxy signed by a logged-in user.
		/// </summary>
		class SignedBanners : Banners
		{
			/// <summary>
			/// Initialized before the constructor body runs, so the login in the constructor
			/// already has the new account's name.
			/// </summary>
			public string User = Services.NewAccount();
			LansaraLogin login;

			public SignedBanners()
			{
				login = Services.SignedIn(User);
				Url = Services.Ads;
			}

			protected override WebRequest GetWebRequest(Uri uri)
			{
				HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);
				login.AttachCredentials(request);
				return request;
			}
		}

		static object Query(string sql, string user)
		{
			using (SqlConnection connection = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=lansara;User ID=lansara;Password=lansara"))
			{
				SqlCommand command = new SqlCommand(sql, connection);
				command.Parameters.Add("@UserName", SqlDbType.NVarChar, 100).Value = user;
				connection.Open();
				// count(*) and sum come back as 64-bit integers, which is why the asserts compare
				// with 1L and 6L.
				return command.ExecuteScalar();
			}
		}

		[Fact]
		public void ActivateUserReturnsTheSignedInUser()
		{
			SignedBanners banners = new SignedBanners();

			Assert.Equal(banners.User, banners.ActivateUser());
		}

		[Fact]
		public void BannersFollowTheChosenCategories()
		{
			SignedBanners banners = new SignedBanners();
			banners.ActivateUser();
			DataSet data = banners.GetUserBannersDataSet();
			Assert.Equal(4, data.Tables["Banners"].Rows.Count);
			Assert.Equal(0, data.Tables["BannerPrints"].Rows.Count);
			DataRow books = data.Tables["UserCategories"].Select("CategoryId = 1")[0];
			Assert.Equal(1, books["Selected"]);

			books["Selected"] = 0;
			// GetChanges keeps only the edited row. Afterwards the banner count drops from 4 to 2,
			// so category 1 held two of the four.
			banners.UpdateUserCategories(data.GetChanges());

			data = banners.GetUserBannersDataSet();
			Assert.Equal(2, data.Tables["Banners"].Rows.Count);
			Assert.Empty(data.Tables["Banners"].Select("CategoryId = 1"));
			Assert.Equal(0, data.Tables["UserCategories"].Select("CategoryId = 1")[0]["Selected"]);
		}

		[Fact]
		public void ClicksAndPrintsAreStored()
		{
			SignedBanners banners = new SignedBanners();
			banners.ActivateUser();
			DataSet data = banners.GetUserBannersDataSet();
			data.Tables["BannerPrints"].Rows.Add(new object[] { 1, 2 });
			data.Tables["BannerPrints"].Rows.Add(new object[] { 3, 1 });

			banners.ReportClick(3);
			// Each report adds the second values 2 and 1, so 3 per report, and the two reports
			// give the sum of 6 checked below.
			banners.ReportPrints(data);
			banners.ReportPrints(data);

			Assert.Equal(1L, Query("select count(*) from clicks where username = @UserName and bannerid = 3", banners.User));
			Assert.Equal(6L, Query("select sum(count) from prints where username = @UserName", banners.User));
			data.Tables["BannerPrints"].Rows.Add(new object[] { 99, 1 });
			// The data still holds the two earlier rows, so the unchanged sum of 6 shows that the
			// failing report stored none of its rows.
			Assert.Throws<SoapException>(() => banners.ReportPrints(data));
			Assert.Equal(6L, Query("select sum(count) from prints where username = @UserName", banners.User));
		}

		[Fact]
		public void RotatorShowsTheUsersBannersAfterLogin()
		{
			LansaraLogin login = new LansaraLogin(new System.ComponentModel.Container());
			Lansara.Windows.Forms.AdRotator.AdRotator rotator = new Lansara.Windows.Forms.AdRotator.AdRotator();
			rotator.AdServiceUrl = Services.Ads;
			rotator.LansaraLogin = login;
			Form form = new Form();
			form.Controls.Add(rotator);
			form.Show();

			// The rotator is wired to the login and shown on a form before this login, so the
			// checks after it rely on the rotator updating itself from the login alone.
			Assert.True(Services.Login(login, Services.NewAccount(), "secret").Successful);

			Assert.Equal("Read more this winter", rotator.Controls[0].Text);
			Assert.Equal(3, rotator.ContextMenu.MenuItems.Count);
			login.LogoutUser();
			Assert.Equal("", rotator.Controls[0].Text);
			form.Close();
		}
	}
}
