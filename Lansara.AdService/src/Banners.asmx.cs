/*
 * Exposes a SOAP web service through which a signed-in client activates its account, downloads its
 * banners and category choices, and reports clicks and prints back. Each web method first resolves
 * the caller's name from the request identity, then creates a fresh DataAccess and passes that
 * name along with the request data. Failures are caught and rethrown as a generic Exception with a
 * message for the client; only ActivateUser keeps the original as the inner exception. The data
 * set returned by GetUserBannersDataSet carries the BannerPrints and UserCategories tables that
 * ReportPrints and UpdateUserCategories later expect back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Xml.Serialization;

namespace Lansara.AdService
{
	[WebService(Namespace="http://www.adservice.example/Storage/")]
	public class Banners : System.Web.Services.WebService
	{
		public Banners()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}
		
		#region Component Designer generated code
		
		private void InitializeComponent()
		{
		}
		#endregion
		
		/// <summary>
		/// Stores the caller's name with a language and email address, then returns the name; an
		/// empty name is refused before the database is touched.
		/// </summary>
		[WebMethod]
		public string ActivateUser()
		{
			string userName;
			
			try
			{
				int languageId;
				
				string email;
				
				AuthenticateUser(out userName, out languageId, out email);
				
				if (userName == "")
					
					throw new Exception("Invalid user");
				
				DataAccess btdata = new DataAccess();
				
				btdata.ActivateUser(userName, languageId, email);
			}
			catch (Exception e)
			{
				throw new Exception("It was not possible to authenticate this user.", e);
			}
			return userName;
		}
		
		[WebMethod]
		public DataSet GetUserBannersDataSet()
		{
			try
			{
				string userName;
				
				AuthenticateUser(out userName);
				
				DataAccess btdata = new DataAccess();
				
				return btdata.GetUserBannersDataSet(userName);
			}
			catch
			{
				// Any failure, an unauthenticated caller included, reaches the client only as this
				// fixed message, and the cause is discarded.
				throw new Exception("It was not possible to retrieve a list of Banners. Check if the database is available and it contains at least one banner in the Banners table.");
			}
		}
		
		[WebMethod]
		public void ReportClick(int bannerId)
		{
			try
			{
				string userName;
				
				AuthenticateUser(out userName);
				
				DataAccess btdata = new DataAccess();
				
				btdata.ReportClick(userName, bannerId);
			}
			catch
			{
				throw new Exception("It was not possible to record a click of a banner. Check if the database is available.");
			}
		}
		
		[WebMethod]
		public void ReportPrints(DataSet printsDataSet)
		{
			try
			{
				
				string userName;
				
				AuthenticateUser(out userName);
				
				DataAccess btdata = new DataAccess();
				
				// Expects the BannerPrints table shaped by GetUserBannersDataSet; if the table is
				// missing, a null is passed on and the call fails into the catch below.
				btdata.ReportPrints(userName, printsDataSet.Tables["BannerPrints"]);
			}
			catch
			{
				throw new Exception("It was not possible to record a click of a banner. Check if the database is available.");
			}
		}
		
		[WebMethod]
		public void UpdateUserCategories(DataSet userCategoriesChangesDataSet)
		{
			try
			{
				string userName;
				
				AuthenticateUser(out userName);
				
				DataAccess btdata = new DataAccess();
				
				btdata.UpdateUserCategories(userName,userCategoriesChangesDataSet.Tables["UserCategories"]);
			}
			catch
			{
				throw new Exception("It was not possible to update the user categories. Check if the database is available.");
			}
		}
		
		/// <summary>
		/// Reads the name from the request identity; only the fallback branch rejects an empty name
		/// or a failed read, while the other two return whatever name the identity carries.
		/// </summary>
		private void AuthenticateUser(out string userName)
		{
			// if the user is authenticated only through the NT account
			if(this.User.Identity is Lansara.Security.Account.LansaraIdentity){
				userName = this.User.Identity.Name;
			}
			// if the user is authenticated through passport
			else if(this.User.Identity is PassportIdentity){
				PassportIdentity id = (PassportIdentity)User.Identity;
				userName = id.Name;
			}
			// any other named identity; an anonymous caller is refused.
			else
			{
				try
				{
					userName = this.User.Identity.Name;
					
					if(userName == "")
						throw new Exception("Invalid user");
				}		
				catch
				{
					throw new Exception("Invalid user");
				}	
			}
		}

		/// <summary>
		/// Adds the language and email for the caller; both known identity types read them from the
		/// profile values Lang_Preference and PreferredEmail, so a missing PreferredEmail value
		/// fails the call, while a missing Lang_Preference converts to 0.
		/// </summary>
		private void AuthenticateUser(out string userName, out int languageId, out string email)
		{
			// if the user is authenticated only through the NT account
			if(this.User.Identity is Lansara.Security.Account.LansaraIdentity){
				AuthenticateUser(out userName);
				Lansara.Security.Account.LansaraIdentity id = (Lansara.Security.Account.LansaraIdentity)User.Identity;	
				languageId= Convert.ToInt32(id.GetProfileObject("Lang_Preference"));
				email = id.GetProfileObject("PreferredEmail").ToString();
			}
			// if the user is authenticated through passport
			else if(this.User.Identity is PassportIdentity){
				AuthenticateUser(out userName);
				PassportIdentity id = (PassportIdentity)User.Identity;	
				languageId= Convert.ToInt32(id.GetProfileObject("Lang_Preference"));
				email = id.GetProfileObject("PreferredEmail").ToString();
			}
			//only for testing purposes.
			else
			{
				AuthenticateUser(out userName);
				languageId = 1033;
				email = "test@mail.example";
			}
		}	
	}
}
