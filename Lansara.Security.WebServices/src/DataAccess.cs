/*
 * Builds one SQL Server connection from the DSN app setting and four stored-procedure commands
 * bound to it; callers set inputs, open the connection, execute, then read the return value and
 * output parameters.
 */
namespace Lansara.Security
{
	using System.ComponentModel;
	using System.Configuration;
	using System.Data.SqlClient;

	/// <summary>
	/// Summary description for DataAccess.
	/// </summary>
	public class DataAccess: Component
	{
		/// <summary>
		/// Every command here shares this connection, so opening it while another call has it open
		/// throws.
		/// </summary>
		public System.Data.SqlClient.SqlConnection sqlConnection1;
		public System.Data.SqlClient.SqlCommand login;
		public System.Data.SqlClient.SqlCommand logout;
		public System.Data.SqlClient.SqlCommand createAccount;
		public System.Data.SqlClient.SqlCommand getAttributes;
	
		public DataAccess(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public DataAccess()
		{
			InitializeComponent();
		}
		
		#region Windows Service Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer Service support - 
		/// do not modify the following method using the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader appSettingsReader1 =
				new System.Configuration.AppSettingsReader();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.login = new System.Data.SqlClient.SqlCommand();
			this.logout = new System.Data.SqlClient.SqlCommand();
			this.createAccount = new System.Data.SqlClient.SqlCommand();
			this.getAttributes = new System.Data.SqlClient.SqlCommand();
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(appSettingsReader1.GetValue("DSN", typeof(string))));
			// 
			// login
			// 
			this.login.CommandText = "dbo.[LogIn]";
			this.login.CommandType = System.Data.CommandType.StoredProcedure;
			this.login.Connection = this.sqlConnection1;
			this.login.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(10)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.login.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserName", System.Data.SqlDbType.NVarChar, 100));
			this.login.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Password", System.Data.SqlDbType.NVarChar, 100));
			this.login.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Key", System.Data.SqlDbType.UniqueIdentifier, 16, System.Data.ParameterDirection.Output, false, ((byte)(0)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// logout
			// 
			this.logout.CommandText = "dbo.[LogOut]";
			this.logout.CommandType = System.Data.CommandType.StoredProcedure;
			this.logout.Connection = this.sqlConnection1;
			this.logout.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(10)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.logout.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserName", System.Data.SqlDbType.NVarChar, 100));
			this.logout.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Key", System.Data.SqlDbType.NVarChar, 100));
			// 
			// createAccount
			// 
			this.createAccount.CommandText = "dbo.[CreateAccount]";
			this.createAccount.CommandType = System.Data.CommandType.StoredProcedure;
			this.createAccount.Connection = this.sqlConnection1;
			this.createAccount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(10)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.createAccount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserName", System.Data.SqlDbType.NVarChar, 100));
			this.createAccount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Password", System.Data.SqlDbType.NVarChar, 100));
			this.createAccount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Email", System.Data.SqlDbType.NVarChar, 100));
			this.createAccount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PreferredLanguageId", System.Data.SqlDbType.NVarChar, 100));
			this.createAccount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LanguageId", System.Data.SqlDbType.NVarChar, 100));
			// 
			// getAttributes
			// 
			this.getAttributes.CommandText = "dbo.[GetAttributes]";
			this.getAttributes.CommandType = System.Data.CommandType.StoredProcedure;
			this.getAttributes.Connection = this.sqlConnection1;
			this.getAttributes.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(10)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.getAttributes.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserName", System.Data.SqlDbType.NVarChar, 100));
		}
		
		#endregion
	}
}
