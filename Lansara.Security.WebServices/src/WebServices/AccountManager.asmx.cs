namespace Lansara.Security.WebServices
{
	using System;
	using System.ComponentModel;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml;

	[WebService(Namespace="http://accounts.example/AccountManager/")]
	public class AccountManager: System.Web.Services.WebService
	{		
		DataAccess dataAccess;
		private System.ComponentModel.IContainer components = null;

		public AccountManager()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			dataAccess = new DataAccess();
			
			InitializeComponent();
		}

		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

		// These are examples of how the server can return more defailed
		// information to a client when query/stored procedure execution fails

		// When a SoapException is "serialized" to a client, only the message 
		// and error code are shipped in the response payload, we override 
		// some details to also return an element that contains an error 
		// return code from our stored procedures. This code also returns
		// the URI of the application as the "Actor" in the resulting SoapException.
		// To do this, we manipulate the "Detail" element"
		//   - the caller can then interpret the return code to see if 
		//     they specified an invalid field (a data validation error),
		//     or whether we encountered an internal error (e.g. a database is down
		//     or a constraint violation) - this could be helpful to internal
		//     staff troubleshooting problems, and telling them more specifics
		//     about what happened (such as instructing them to "check error logs"

		private SoapException ServerError(string message, int returnCode)
		{
			return DetailedError(message, SoapException.ServerFaultCode, returnCode);
		}

		private SoapException ClientError(string message, int returnCode)
		{
			return DetailedError(message, SoapException.ClientFaultCode, returnCode);
		}

		private SoapException DetailedError(string message, XmlQualifiedName errorType, int returnCode)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// Create the Detail element 
			XmlNode detailNode = xmlDoc.CreateNode(
				XmlNodeType.Element, 
				SoapException.DetailElementName.Name, 
				SoapException.DetailElementName.Namespace);

			XmlNode errorNode = xmlDoc.CreateNode(XmlNodeType.Element, "ErrorInformation", "http://accounts.example/AccountManager/");
		
			// Create the ReturnCode attribute and add it 
			XmlAttribute returnCodeAttribute = xmlDoc.CreateAttribute("t", "ReturnCode", "http://accounts.example/AccountManager/");
			returnCodeAttribute.Value = Convert.ToString (returnCode);
			errorNode.Attributes.Append(returnCodeAttribute);

			// append the child node
			detailNode.AppendChild(errorNode);

			SoapException soapEx = new SoapException(message, errorType, Context.Request.Url.AbsoluteUri, detailNode);
			return soapEx;
		}

		[WebMethod]
		public void Login(string name, string password, out byte[] key)
		{
			dataAccess.login.Parameters["@UserName"].Value = name;
			dataAccess.login.Parameters["@Password"].Value = password;
			
			dataAccess.login.Connection.Open();
			try
			{
				dataAccess.login.ExecuteNonQuery();
				int rc = (int)dataAccess.login.Parameters["@RETURN_VALUE"].Value;
				if (rc != 0)
					throw ClientError("Error:  " + rc.ToString(), rc);
				key = ((Guid)dataAccess.login.Parameters["@Key"].Value).ToByteArray();
			}
			finally
			{
				dataAccess.login.Connection.Close();
			}
		}

		[WebMethod]
		public void Logout(string name, byte[] token)
		{
			Guid key = new Guid(token);
			dataAccess.logout.Parameters["@UserName"].Value = name;
			dataAccess.logout.Parameters["@Key"].Value = key.ToString();
			
			dataAccess.logout.Connection.Open();
			try
			{
				dataAccess.logout.ExecuteNonQuery();			
			}
			finally
			{
				dataAccess.logout.Connection.Close();
			}

		}

		[WebMethod]
		public void CreateNewLogin(string name, string password, int languagePref, string emailAddress)
		{
			dataAccess.createAccount.Parameters["@UserName"].Value = name;
			dataAccess.createAccount.Parameters["@Password"].Value = password;
			dataAccess.createAccount.Parameters["@Email"].Value = emailAddress;
			dataAccess.createAccount.Parameters["@PreferredLanguageId"].Value = languagePref.ToString();
			dataAccess.createAccount.Parameters["@LanguageId"].Value = languagePref.ToString();

			//try and create the account
			dataAccess.createAccount.Connection.Open();
			try
			{
				dataAccess.createAccount.ExecuteNonQuery();
				int rc = (int)dataAccess.createAccount.Parameters["@RETURN_VALUE"].Value;
				if (rc != 0)
					throw ClientError("Error:  " + rc.ToString(), rc);
			}
			finally
			{
				dataAccess.createAccount.Connection.Close();
			}

		}
	}
}
