/*
 * Runs every database operation of the banner service against the SQL Server named by the DSN app
 * setting, opening a new connection per call and closing it in a finally block. Writes that may
 * touch several rows, and the user activation, run inside one transaction that is rolled back and
 * rethrown on any error, so a batch of prints or category changes is stored whole or not at all.
 * The private builders create stored-procedure or EXEC text commands with typed parameters, and
 * callers fill in the values before running them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace Lansara.AdService
{
	public class DataAccess
	{	
		public DataAccess()
		{
		}

		/// <summary>
		/// Runs InsertActiveUser within a transaction, so the row is committed only if the
		/// procedure completes.
		/// </summary>
		public void ActivateUser(string userName, int languageId, string email)
		{
			SqlConnection cn = GetSqlConnection();
			cn.Open();

			SqlTransaction transaction = cn.BeginTransaction();

			try
			{
				SqlCommand cmd = GetInsertActiveUserCommand(cn, transaction);		
	
				cmd.Parameters["@UserName"].Value = userName;
				cmd.Parameters["@LanguageId"].Value = languageId;
				cmd.Parameters["@Email"].Value = email;

				if (cn.State != ConnectionState.Open)
					cn.Open();

				cmd.ExecuteNonQuery();

				transaction.Commit();
			}
			catch 
			{
				transaction.Rollback();
				throw;
			}
			finally
			{
				cn.Close();
			}
		}
		
		/// <summary>
		/// Builds the data set handed to the client: banners and category choices for the user from
		/// two procedures, plus an empty BannerPrints table with int BannerId and Count columns for
		/// the client to fill and send back to ReportPrints.
		/// </summary>
		public DataSet GetUserBannersDataSet(string userName)
		{
			SqlConnection cn = GetSqlConnection();
			
			DataSet dataSet = new DataSet();
			
			cn.Open();

			try
			{
				SqlDataAdapter adapter = GetBannersDataAdapter(cn);
				
				adapter.SelectCommand.Parameters["@UserName"].Value = userName;
				
				adapter.Fill(dataSet, "Banners");
				
				adapter = GetUserCategoriesDataAdapter(cn, null);
				
				adapter.SelectCommand.Parameters["@UserName"].Value = userName;
				
				// The adapter's insert and delete commands are built with a null transaction but
				// are never run here; only Fill uses the select command.
				adapter.Fill(dataSet, "UserCategories");
				
				DataTable table = new DataTable("BannerPrints");
				
				table.Columns.Add("BannerId", typeof(int));
				
				table.Columns.Add("Count", typeof(int));
				
				dataSet.Tables.Add(table);
			}
			finally
			{
				cn.Close();
			}
			
			return dataSet;
		}
		
		/// <summary>
		/// A single click needs no transaction; the ReportClick procedure is run once with the user
		/// name and banner id.
		/// </summary>
		public void ReportClick(string userName, int bannerId)
		{
			SqlConnection cn = this.GetSqlConnection();
			
			cn.Open();
			
			try
			{
				SqlCommand cmd = new SqlCommand("ReportClick", cn);
				
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter param;
		
				param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
				
				param.Direction = ParameterDirection.Input;
				
				param.Value = userName;

				param = cmd.Parameters.Add("@BannerId", SqlDbType.Int);
				
				param.Direction = ParameterDirection.Input;
				
				param.Value = bannerId;

				if (cn.State != ConnectionState.Open)
					cn.Open();

				cmd.ExecuteNonQuery();
			}
			finally 
			{
				cn.Close();
			}
		}
		
		/// <summary>
		/// Runs ReportPrint once for each row, e.g. two rows (7, 3) and (9, 1) give two calls with
		/// counts 3 and 1, committed together; a row whose values are not boxed ints fails its cast
		/// and rolls back the earlier calls.
		/// </summary>
		public void ReportPrints(string userName, DataTable dt)
		{
			SqlConnection cn = this.GetSqlConnection();
			
			cn.Open();
			
			SqlTransaction transaction = cn.BeginTransaction();
			
			try
			{
				foreach (DataRow row in dt.Rows)
				{
					SqlCommand cmd = new SqlCommand("ReportPrint", cn);
				
					cmd.Transaction = transaction;
				
					cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter param;
	
					param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
				
					param.Direction = ParameterDirection.Input;
				
					param.Value = userName;

					param = cmd.Parameters.Add("@BannerId", SqlDbType.Int);
				
					param.Direction = ParameterDirection.Input;
				
					param.Value = (int) row["BannerId"];

					param = cmd.Parameters.Add("@Count", SqlDbType.Int);
				
					param.Direction = ParameterDirection.Input;
				
					param.Value = (int) row["Count"];

					if (cn.State != ConnectionState.Open)
						cn.Open();
					
					cmd.ExecuteNonQuery();
				}
			
				transaction.Commit();
			}
			catch 
			{
				transaction.Rollback();
				throw;
			}
			finally 
			{
				cn.Close();
			}
		}	

		/// <summary>
		/// Turns edits of the Selected column into inserts or deletes: a row changed from 0 to 1
		/// runs InsertUserCategory, one changed from 1 to 0 runs DeleteUserCategory, and an
		/// unchanged row runs nothing.
		/// </summary>
		public void UpdateUserCategories(string userName, DataTable userCategoriesChangesTable)
		{
			SqlConnection cn = this.GetSqlConnection();
			
			cn.Open();
			
			SqlTransaction transaction = cn.BeginTransaction();

			try
			{
				SqlCommand insertCommand = this.GetUserCategoriesInsertCommand(cn, transaction);
				SqlCommand deleteCommand = this.GetUserCategoriesDeleteCommand(cn, transaction);
				
				foreach (DataRow row in userCategoriesChangesTable.Rows)
				{
					// modified records
					if (row.HasVersion(DataRowVersion.Original))
					{
						int origSelected = (int) row["Selected", DataRowVersion.Original];

						int curSelected  = (int) row["Selected", DataRowVersion.Current];
						
						// Any value other than 1 counts as a deselection, e.g. a change from 1 to
						// 2 runs the delete.
						if (curSelected != origSelected)
						{
							int categoryId = (int) row["CategoryId"];
							
							if (curSelected == 1)
							{
								insertCommand.Parameters["@UserName"].Value = userName;
								insertCommand.Parameters["@CategoryId"].Value = categoryId;
								insertCommand.ExecuteNonQuery();
							}
							else
							{
								deleteCommand.Parameters["@UserName"].Value = userName;
								deleteCommand.Parameters["@CategoryId"].Value = categoryId;
								deleteCommand.ExecuteNonQuery();
							}
						}
					}					
				}

				transaction.Commit();
			}

			catch(Exception e)
			{
				transaction.Rollback();
				throw e;
			}
			finally 
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Returns an unopened connection; a missing or empty DSN setting raises an exception
		/// before any connection is made.
		/// </summary>
		private SqlConnection GetSqlConnection()
		{
			string connectionString = ConfigurationSettings.AppSettings["DSN"];

			if (connectionString == null || connectionString == "")
				throw new Exception("DSN entry not defined in .Config file. Please check if you have a .Config file in the same folder as the executable.");
			
			SqlConnection cn = new SqlConnection(connectionString);
			
			return cn;
		}
	
		private SqlCommand GetInsertActiveUserCommand(SqlConnection cn, SqlTransaction transaction)
		{
			SqlParameter param;

			SqlCommand cmd = new SqlCommand("InsertActiveUser", cn);
				
			cmd.Transaction = transaction;
				
			cmd.CommandType = CommandType.StoredProcedure;

			param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
				
			param.Direction = ParameterDirection.Input;

			param = cmd.Parameters.Add("@LanguageId", SqlDbType.Int);
				
			param.Direction = ParameterDirection.Input;
				
			param = cmd.Parameters.Add("@Email", SqlDbType.NVarChar, 100);
				
			param.Direction = ParameterDirection.Input;
				
			param = cmd.Parameters.Add("@UserId", SqlDbType.Int);
				
			param.Direction = ParameterDirection.Output;

			return cmd;
		}
	
		private SqlCommand GetBannersSelectCommand(SqlConnection cn)
		{
			SqlCommand cmd = new SqlCommand("Exec GetUserBanners @UserName", cn);
			
			cmd.CommandType = CommandType.Text;

			SqlParameter param;
	
			param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
			
			param.Direction = ParameterDirection.Input;
			
			return cmd;
		}

		private SqlDataAdapter GetBannersDataAdapter(SqlConnection cn)
		{
			SqlDataAdapter adapter = new SqlDataAdapter(this.GetBannersSelectCommand(cn));
	
			return adapter;
		}

		private SqlCommand GetUserCategoriesSelectCommand(SqlConnection cn)
		{
			SqlCommand cmd = new SqlCommand("EXEC GetUserCategories @UserName", cn);
			
			cmd.CommandType = CommandType.Text;

			SqlParameter param;
	
			param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
			
			param.Direction = ParameterDirection.Input;
			
			return cmd;
		}

		/// <summary>
		/// SourceColumn ties the parameters to the UserName and CategoryId columns for adapter
		/// updates; UpdateUserCategories instead sets the values directly.
		/// </summary>
		private SqlCommand GetUserCategoriesInsertCommand(SqlConnection cn, SqlTransaction transaction)
		{
			SqlParameter param;

			SqlCommand cmd = new SqlCommand("InsertUserCategory", cn);
				
			cmd.Transaction = transaction;
				
			cmd.CommandType = CommandType.StoredProcedure;

			param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
				
			param.Direction = ParameterDirection.Input;
				
			param.SourceColumn = "UserName";
				
			param = cmd.Parameters.Add("@CategoryId", SqlDbType.Int);
				
			param.Direction = ParameterDirection.Input;
				
			param.SourceColumn = "CategoryId";

			return cmd;
		}
	
		private SqlCommand GetUserCategoriesDeleteCommand(SqlConnection cn, SqlTransaction transaction)
		{
			SqlParameter param;

			SqlCommand cmd = new SqlCommand("DeleteUserCategory", cn);
				
			cmd.Transaction = transaction;
				
			cmd.CommandType = CommandType.StoredProcedure;

			param = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 100);
				
			param.Direction = ParameterDirection.Input;
				
			param.SourceColumn = "UserName";
				
			param = cmd.Parameters.Add("@CategoryId", SqlDbType.Int);
				
			param.Direction = ParameterDirection.Input;
				
			param.SourceColumn = "CategoryId";

			return cmd;
		}
	
		/// <summary>
		/// Wraps the category select command with insert and delete commands bound to the given
		/// transaction.
		/// </summary>
		private SqlDataAdapter GetUserCategoriesDataAdapter(SqlConnection cn, SqlTransaction transaction)
		{
			SqlDataAdapter adapter = new SqlDataAdapter(this.GetUserCategoriesSelectCommand(cn));

			adapter.InsertCommand = this.GetUserCategoriesInsertCommand(cn, transaction);

			adapter.DeleteCommand = this.GetUserCategoriesDeleteCommand(cn, transaction);
			
			return adapter;
		}
	
	}
}
