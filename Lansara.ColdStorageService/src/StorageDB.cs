/*
 * Gives a SOAP web service one method per SQL Server stored procedure for per-user storage:
 * storage records, folders, files and file chunks. Each stored-procedure method builds its
 * SqlCommand on its first call and caches it in a field. On every later call it only overwrites
 * the parameter values, then hands the command to one of four private executors; GetError runs its
 * own command. All commands share the one connection set up in the constructor. The executors open
 * it when it is closed and close it afterwards, except ExecuteReader, which leaves closing to the
 * reader it returns. A positive procedure return value becomes a SoapException whose message and
 * type come from the GetError procedure.
 */
namespace Lansara.ColdStorageService
{
    using System;
	using System.IO;
    using System.ComponentModel;
	using System.Diagnostics;

	using System.Xml;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	/// This class is used to interact with DataBase as a proxy
	/// </summary>
	public class StorageDB : System.ComponentModel.Component
	{
		/// <summary>
		/// Prefix of the error element and its attributes in the fault detail built by
		/// FormatExceptionDetail.
		/// </summary>
		const string LansaraPrefix = "Lansara";
		
		/// <summary>
		/// Namespace URI bound to LansaraPrefix in that fault detail.
		/// </summary>
		const string LansaraUri = "http://www.storage-vendor.example";
		
		/// <summary>
		/// Passed as the actor of every SoapException built by FormatSoapException.
		/// </summary>
		const string LansaraStorageWebService = "StorageWebService";
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand insertStorage;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand deleteStorage;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand insertFolder;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand copyFolder;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand deleteFolder;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand renameFolder;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand moveFolder;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand insertFile;
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand renameFile;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand deleteFile;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand copyFile;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand copyFileToFolder;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand getFile;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand moveFile;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand insertChunk;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand getChunk;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand getStorageHierarchy;
	
	
		/// <summary>
		///Acts as a  SQL Stored procedure 
		/// </summary>
		System.Data.SqlClient.SqlCommand getError;
	
	
		/// <summary>
		///SQL Connection Object 
		/// </summary>
		System.Data.SqlClient.SqlConnection storageDbConnection;
	
	
		private void InitializeComponent()
		{
		}
	
	
		/// <summary>
		///Constructor 
		/// </summary>
		public StorageDB(string connectstring) 
		{
			// The connection is only configured here. The executors and GetError open it for each
			// call and close it again, so no connection stays open between calls, except while a
			// GetFile reader is alive.
			storageDbConnection = new SqlConnection();
			storageDbConnection.ConnectionString = connectstring;
		}
	
	
		/// <summary>
		///Builds stored procedure commands 
		/// </summary>
		void BuildStoredProcedure(string procedurename, out SqlCommand command)
		{
			// Every command gets a @RETURN_VALUE parameter first, and the executors read it as the
			// procedure's error code; method-specific parameters are added after it. The command
			// is bound to the shared connection, so all commands of one StorageDB use that single
			// connection.
			command = new System.Data.SqlClient.SqlCommand();
			command.CommandText = procedurename;
			command.CommandType = CommandType.StoredProcedure;
			command.Connection =  storageDbConnection;
			command.Parameters.Add( new SqlParameter( "@RETURN_VALUE" , SqlDbType.Int ) );
			command.Parameters["@RETURN_VALUE"].Direction = ParameterDirection.ReturnValue;
		}
		
		/// <summary>
		///Method which formats error messages 
		/// </summary>

		public XmlNode FormatExceptionDetail(int errorCode, int errorType, string errorString)
		{

			// Nodes come from a throwaway XmlDocument, and the root is returned without being
			// appended to it. For errorCode 7, errorType 2 and text "Folder exists", the one child
			// carries errorType="2", errorCode="7" and description="Folder exists".
			XmlDocument xmlException = new XmlDocument();
			// The root must carry SoapException's detail element name and namespace so it is
			// serialized as the fault's detail. Result: a detail element holding one Lansara:error
			// element with errorType, errorCode and description attributes in the LansaraUri
			// namespace.
			XmlNode root = xmlException.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
			XmlNode detailNode = xmlException.CreateElement(LansaraPrefix, "error", LansaraUri);
			XmlAttribute errorTypeAttr = xmlException.CreateAttribute(LansaraPrefix, "errorType", LansaraUri);
			errorTypeAttr.Value = errorType.ToString();
			detailNode.Attributes.Append(errorTypeAttr);
			XmlAttribute errorCodeAttr = xmlException.CreateAttribute(LansaraPrefix, "errorCode", LansaraUri);
			errorCodeAttr.Value = errorCode.ToString();
			detailNode.Attributes.Append(errorCodeAttr);
			XmlAttribute descAttr = xmlException.CreateAttribute(LansaraPrefix, "description", LansaraUri);
			descAttr.Value = errorString; 
			detailNode.Attributes.Append(descAttr);
			root.AppendChild(detailNode);

			return root; 
		}

		/// <summary>
		///Formats native error messages into soap error messages 
		/// </summary>

		public SoapException FormatSoapException(string userName, int errorCode)
		{
			// Same fault, built with no inner exception.
			return FormatSoapException(userName, errorCode, null);
		}

		/// <summary>
		///Formats native error messages into soap error messages with inner exception 
		/// </summary>

		public SoapException FormatSoapException(string userName, int errorCode, Exception innerException)
		{
			int errorType;
			string errorString;
			XmlNode detailNode;
			try
			{
				// GetError looks up the type and message for the code. Any failure there,
				// including an empty result, falls into the catch below.
				GetError(userName, errorCode, out errorType, out errorString);

				detailNode = FormatExceptionDetail(errorCode, errorType, errorString);
			}
			catch 
			{
				// errorCode is reset before the message is built. So the fallback text is always
				// "Unknown Error: -1", both errorCode and errorType in the detail are -1, and the
				// caller's original code does not appear in this fault.
				errorCode = -1;
				errorString = "Unknown Error: " + errorCode.ToString();
				detailNode = FormatExceptionDetail(errorCode, errorCode, errorString); 
				Debug.WriteLine(errorString);
			}
				
			
			// Every fault is a server fault with LansaraStorageWebService as its actor, and the
			// message from GetError as its text.
			SoapException soapException  = new SoapException(errorString, SoapException.ServerFaultCode, LansaraStorageWebService, detailNode, innerException );
			return soapException;	
			
		}

	
		/// <summary>
		///Executes a non-query based Stored Procedure 
		/// </summary>
		private void ExecuteNonQuery(SqlCommand command)
		{
			int errorCode = -1;
			try
			{
				// The connection is opened only if it is closed, so one that is already open is
				// reused as is.
				if (command.Connection.State == ConnectionState.Closed)
					command.Connection.Open();

				command.ExecuteNonQuery();
			
				errorCode = (int)command.Parameters["@RETURN_VALUE"].Value ;
				// Only a positive return value counts as an error; 0 and negative values return
				// normally. Every command passed here must have @UserName, because the fault reads
				// it. FormatSoapException runs GetError on this same connection while it is still
				// open, and GetError closes it, so the finally below then finds it closed.
				if (errorCode > 0 )
					throw FormatSoapException((string)command.Parameters["@UserName"].Value, errorCode); 
				
			}
			catch (Exception e)
			{
				// Any exception, including the SoapException thrown above, reaches the caller
				// after the finally has run.
				throw e;
			}
			finally
			{
				// This runs on success and failure alike, so each call leaves the shared
				// connection closed for the next command.
				if (command.Connection.State == ConnectionState.Open)
					command.Connection.Close();
			}
		}
	
	
		/// <summary>
		///Executes a data reader based Stored Procedure 
		/// </summary>
		private SqlDataReader ExecuteReader(SqlCommand command)
		{
			SqlDataReader reader = null;
			try
			{
				int errorCode = -1;
				if (command.Connection.State == ConnectionState.Closed)
					command.Connection.Open();

				// CloseConnection ties the connection to the reader: it stays open after this
				// method returns and closes when the caller closes the reader, which is why the
				// finally is empty. SingleRow asks the provider for at most one row.
				reader = command.ExecuteReader(CommandBehavior.SingleRow|CommandBehavior.CloseConnection);
				// While the reader is open, the return value is normally not yet populated, so
				// this check is then skipped. GetFile reads the code itself after closing the
				// reader.
				if (command.Parameters["@RETURN_VALUE"].Value != null)
				{	errorCode = (int)command.Parameters["@RETURN_VALUE"].Value ;
					if (errorCode > 0 )
						throw FormatSoapException((string)command.Parameters["@UserName"].Value, errorCode); 
				}
			}
			catch (Exception e)
			{
				throw e; 
			}
			finally
			{}

			return reader;
		}

		
		/// <summary>
		///Executes an scalar based Stored Procedure 
		/// </summary>
		private object ExecuteScalar(SqlCommand command)
		{
			object result = null; 

			try
			{
				int errorCode = -1;
				if (command.Connection.State == ConnectionState.Closed)
					command.Connection.Open();

				// This yields the first column of the first row, or null when the procedure
				// returns no rows.
				result = command.ExecuteScalar();
				// Same error rule as ExecuteNonQuery, except that a null return value is let
				// through unchecked.
				if (command.Parameters["@RETURN_VALUE"].Value != null)
				{	errorCode = (int)command.Parameters["@RETURN_VALUE"].Value ;
					if (errorCode > 0)
						throw FormatSoapException((string)command.Parameters["@UserName"].Value, errorCode); 
				}
			}
			catch (Exception e)
			{
				throw e; 
			}
			finally
			{
				// The connection is closed whether the call succeeded or threw, matching
				// ExecuteNonQuery.
				if (command.Connection.State == ConnectionState.Open)
					command.Connection.Close();
			}

			return result;
		}


		/// <summary>
		///Executes an xml based Stored Procedure 
		/// </summary>
		private void ExecuteXMLReader(SqlCommand command, out string s)
		{
			XmlReader reader = null;
			int errorCode = -1;
			// s stays empty unless the whole XML result loads and the return value is not
			// positive.
			s = "";

			try
			{
				if (command.Connection.State == ConnectionState.Closed)
					command.Connection.Open();

				// The XML stream is parsed into a DataSet so that GetXml can later re-serialize it
				// as one string.
				DataSet ds = new DataSet();
				reader = command.ExecuteXmlReader(); 

				ds.ReadXml(reader);
			
				// The return value is set only once the reader is closed, after the whole XML
				// result has been loaded into the DataSet.
				reader.Close();
				errorCode = (int)command.Parameters["@RETURN_VALUE"].Value ;
				
				if (errorCode > 0 )
					throw FormatSoapException((string)command.Parameters["@UserName"].Value, errorCode); 
			
				s = ds.GetXml(); 
			}
			catch (Exception e)
			{
				// The connection is closed first, so the GetError call inside FormatSoapException
				// opens it afresh.
				command.Connection.Close();
				// A NullReferenceException is turned into a SOAP fault built from the current
				// @RETURN_VALUE, with the original kept as the inner exception. Every other
				// exception, including a SoapException from the check above, is rethrown
				// unchanged.
				if (e is NullReferenceException)
					throw FormatSoapException((string)command.Parameters["@UserName"].Value, (int)command.Parameters["@RETURN_VALUE"].Value, e); 
				throw e;
			}
			finally
			{
				// The ReadState check stops a second Close, since the success path has already
				// closed the reader.
				if (reader != null && reader.ReadState != ReadState.Closed)	
					reader.Close();
				
				if (command.Connection.State == ConnectionState.Open)
					command.Connection.Close();
			}
		}


		/// <summary>
		///	Executes the GetError Stored Procedure 
		/// </summary>
		public void GetError(	string userName,
								int	ErrorCode,
								out int	errorType,
								out string	errorString)
		{
			// The command is cached like the others, but it runs directly rather than through an
			// executor and never checks @RETURN_VALUE. It is the lookup the executors rely on,
			// through FormatSoapException, to word their faults.
			if (getError == null)
			{
				BuildStoredProcedure("GetError", out getError);

				getError.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NChar,0,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),null,DataRowVersion.Current,null));
				getError.Parameters.Add(new SqlParameter("@ErrorCode",SqlDbType.Int,0,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),null,DataRowVersion.Current,null));
			}

			// Both values are overwritten on every call, so the cached command carries nothing
			// over from the previous lookup.
			getError.Parameters["@UserName"].Value = userName;

			getError.Parameters["@ErrorCode"].Value = ErrorCode;


			//Sends the Command

			if (getError.Connection.State == ConnectionState.Closed)
				getError.Connection.Open();

			DataSet ds = new DataSet();
			System.Xml.XmlReader xmlReader = getError.ExecuteXmlReader();
			ds.ReadXml(xmlReader);

			// Only the first row of the first table is used: column 0 is the error type and column
			// 1 the message. An empty result throws here, and FormatSoapException turns that into
			// its fallback fault.
			DataRow dr = ds.Tables[0].Rows[0];
			errorType = System.Convert.ToInt32(dr[0]);
			errorString = dr[1].ToString();

			xmlReader.Close();
			getError.Connection.Close();

		}
        #region InsertStorage
		/// <summary>
		/// Executes the InsertStorage Stored Procedure 
		/// </summary>
		public void InsertStorage(
							   string userName,
				               int    languageid,
			                   int    limit,
							   string email)
		{
			// Parameters are declared only on the first call. A change to the procedure name or
			// parameter list here only affects a new StorageDB, since an existing one keeps
			// reusing its cached command.
			if (insertStorage == null)
			{
				BuildStoredProcedure("InsertStorage", out insertStorage);
	
				insertStorage.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertStorage.Parameters.Add(new SqlParameter("@LanguageId",SqlDbType.Int,8,ParameterDirection.Input,true,((System.Byte)(19)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertStorage.Parameters.Add(new SqlParameter("@Limit",SqlDbType.BigInt,8,ParameterDirection.Input,true,((System.Byte)(19)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertStorage.Parameters.Add(new SqlParameter("@Email",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			insertStorage.Parameters["@UserName"].Value = userName;
			insertStorage.Parameters["@LanguageId"].Value = languageid;
			insertStorage.Parameters["@Limit"].Value = limit;
			insertStorage.Parameters["@Email"].Value = email;
			

			// A positive return value from the procedure surfaces from here as a SoapException
			// whose text comes from GetError.
			ExecuteNonQuery(insertStorage);

	
		}

		#endregion
	
        #region DeleteStorage
		/// <summary>
		/// Executes the DeleteStorage Stored Procedure 
		/// </summary>
		public void DeleteStorage(
							string userName)
		{
			if (deleteStorage == null)
			{
				BuildStoredProcedure("DeleteStorage", out deleteStorage);
	
				 deleteStorage.Parameters.Add( new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,(System.Byte)(0),(System.Byte)(0),"",DataRowVersion.Current,null));
				 
			}
	
			deleteStorage.Parameters["@UserName"].Value = userName;
			
			// Only the user name is sent, so the procedure alone decides what belongs to that
			// storage.
			ExecuteNonQuery(deleteStorage);
		}
		#endregion


        #region RenameFile
		/// <summary>
		/// Executes the RenameFile Stored Procedure 
		/// </summary>
		public void RenameFile(string userName,
							   string path,
							   string  filename)
		{
			if (renameFile == null)
			{
				BuildStoredProcedure("RenameFile", out renameFile);
	
				 
				renameFile.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				renameFile.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				renameFile.Parameters.Add(new SqlParameter("@FileName",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			renameFile.Parameters["@UserName"].Value = userName;
			renameFile.Parameters["@path"].Value = path;
			renameFile.Parameters["@FileName"].Value = filename;
			
			ExecuteNonQuery(renameFile);
		}
		#endregion


        #region InsertFile
		/// <summary>
		/// Executes the InsertFile Stored Procedure 
		/// </summary>
		public void InsertFile( string userName,
								string path,
								string filename,
								int size,
								string TCPIPaddress,
								int chunkcount,
								out int fileId)
		{
			if (insertFile == null)
			{
				BuildStoredProcedure("InsertFile", out insertFile);
	
				insertFile.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFile.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFile.Parameters.Add(new SqlParameter("@FileName",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFile.Parameters.Add(new SqlParameter("@Size",SqlDbType.BigInt,8,ParameterDirection.Input,true,((System.Byte)(19)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFile.Parameters.Add(new SqlParameter("@TCPIP",SqlDbType.NVarChar,16,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFile.Parameters.Add(new SqlParameter("@ChunkCount",SqlDbType.Int,4,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				// @FileId is an output parameter. The procedure fills it, and InsertFile reads it
				// once the command has run.
				insertFile.Parameters.Add(new SqlParameter("@FileId",SqlDbType.Int,4,ParameterDirection.Output,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			
			insertFile.Parameters["@UserName"].Value = userName;
			insertFile.Parameters["@Path"].Value = path;
			insertFile.Parameters["@FileName"].Value = filename;
			insertFile.Parameters["@Size"].Value = size;
			insertFile.Parameters["@TCPIP"].Value = TCPIPaddress;
			insertFile.Parameters["@ChunkCount"].Value = chunkcount;
		 
			ExecuteNonQuery(insertFile);
			// The output value is still held on the cached parameter after ExecuteNonQuery has
			// closed the connection. This line is reached only when the return value was not
			// positive, because a positive one throws first.
			fileId = (int)insertFile.Parameters["@FileId"].Value;
			
		}
		#endregion


        #region DeleteFile
		/// <summary>
		/// Executes the DeleteFile Stored Procedure 
		/// </summary>
		public void DeleteFile(
						string userName,
						string path)
		{
			if (deleteFile == null)
			{
				BuildStoredProcedure("DeleteFile", out deleteFile);
	
				deleteFile.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				deleteFile.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				
			}
	
			
			deleteFile.Parameters["@UserName"].Value = userName;
			deleteFile.Parameters["@Path"].Value = path;
			
			// Fails through ExecuteNonQuery's positive-return-value rule, like the other write
			// methods.
			ExecuteNonQuery(deleteFile);
		}
		#endregion


        #region DeleteFolder
		/// <summary>
		/// Executes the DeleteFolder Stored Procedure 
		/// </summary>
		public void DeleteFolder(
						string userName,
						string path)
		{
			if (deleteFolder == null)
			{
				BuildStoredProcedure("DeleteFolder", out deleteFolder);
	
					deleteFolder.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
					deleteFolder.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			deleteFolder.Parameters["@UserName"].Value = userName;
			deleteFolder.Parameters["@Path"].Value = path;
		
		
			// The same single path string identifies the folder, as it does the file in
			// DeleteFile.
			ExecuteNonQuery(deleteFolder);
		}
		#endregion


        #region InsertFolder
		/// <summary>
		/// Executes the InsertFolder Stored Procedure 
		/// </summary>
		public void InsertFolder(
								string userName,
								string path,
								string foldername)
		{
			if (insertFolder == null)
			{
				BuildStoredProcedure("InsertFolder", out insertFolder);
	
				insertFolder.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFolder.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertFolder.Parameters.Add(new SqlParameter("@FolderName",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			insertFolder.Parameters["@UserName"].Value = userName;
			insertFolder.Parameters["@Path"].Value = path;
			insertFolder.Parameters["@FolderName"].Value = foldername;
		
		
			// path and foldername reach the procedure as separate values; they are not joined
			// here.
			ExecuteNonQuery(insertFolder);
		}
		#endregion


        #region CopyFile
		/// <summary>
		/// Executes the CopyFile Stored Procedure 
		/// </summary>
		public void CopyFile(string userName,
							string sourceFile,
							string destinationFile)
		{
			if (copyFile == null)
			{
				BuildStoredProcedure("CopyFile", out copyFile);
	
				copyFile.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFile.Parameters.Add(new SqlParameter("@Source",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFile.Parameters.Add(new SqlParameter("@Destination",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFile.Parameters.Add(new SqlParameter("@FileName",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			copyFile.Parameters["@UserName"].Value = userName;
			copyFile.Parameters["@Source"].Value = sourceFile;
			// The destination is split so the procedure gets the target folder and the file name
			// separately. For example, @"\docs\report.txt" gives @Destination = @"\docs" and
			// @FileName = "report.txt".
			string destDir = Path.GetDirectoryName(destinationFile);
			string destFileName = Path.GetFileName(destinationFile);
			copyFile.Parameters["@Destination"].Value = destDir;
			copyFile.Parameters["@FileName"].Value = destFileName;
		
			
			
			ExecuteNonQuery(copyFile);
		}
		#endregion


        #region CopyFileToFolder
		/// <summary>
		/// Executes the CopyFileToFolder Stored Procedure 
		/// </summary>
		public void CopyFileToFolder(string userName,
			string sourceFile,
			string destinationFolder)
		{

			if (copyFileToFolder == null)
			{
				BuildStoredProcedure("CopyFileToFolder", out copyFileToFolder);
	
				copyFileToFolder.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFileToFolder.Parameters.Add(new SqlParameter("@Source",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFileToFolder.Parameters.Add(new SqlParameter("@Destination",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			copyFileToFolder.Parameters["@UserName"].Value = userName;
			copyFileToFolder.Parameters["@Source"].Value = sourceFile;
			// Unlike CopyFile, destinationFolder is passed whole and no @FileName is sent, so the
			// procedure picks the name inside the folder.
			copyFileToFolder.Parameters["@Destination"].Value = destinationFolder;
			

			ExecuteNonQuery(copyFileToFolder);
		}
		#endregion

        #region CopyFolder
		/// <summary>
		/// Executes the CopyFolder Stored Procedure 
		/// </summary>
		public void CopyFolder(
						string userName,
						string source,
						string destination)
		{
			if (copyFolder == null)
			{
				BuildStoredProcedure("copyFolder", out copyFolder);
	
				copyFolder.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFolder.Parameters.Add(new SqlParameter("@Source",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				copyFolder.Parameters.Add(new SqlParameter("@Destination",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			copyFolder.Parameters["@UserName"].Value = userName;
			copyFolder.Parameters["@Source"].Value = source;
			copyFolder.Parameters["@Destination"].Value = destination;
			
			// source and destination are passed unchanged, with no path splitting as in CopyFile.
			ExecuteNonQuery(copyFolder);
		}
		#endregion

        #region RenameFolder
		/// <summary>
		/// Executes the RenameFolder Stored Procedure 
		/// </summary>
		public void RenameFolder(string userName,
			string path,
			string foldername)
		{
			if (renameFolder == null)
			{
				BuildStoredProcedure("RenameFolder", out renameFolder);
	
				renameFolder.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				renameFolder.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				renameFolder.Parameters.Add(new SqlParameter("@FolderName",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			renameFolder.Parameters["@UserName"].Value = userName;
			renameFolder.Parameters["@Path"].Value = path;
			renameFolder.Parameters["@FolderName"].Value = foldername;
		
			// Same parameter layout as InsertFolder, but run against the RenameFolder procedure.
			ExecuteNonQuery(renameFolder);
		}
		#endregion


        #region InsertChunk
		/// <summary>
		/// Executes the InsertChunk Stored Procedure 
		/// </summary>
		public void InsertChunk(
							string userName,
							int fileID,
							int sequence,
							byte[] data,
							out int count)
		{
			if (insertChunk == null)
			{
				BuildStoredProcedure("InsertChunk", out insertChunk);
	
				insertChunk.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertChunk.Parameters.Add(new SqlParameter("@FileId",SqlDbType.Int,4,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertChunk.Parameters.Add(new SqlParameter("@Sequence",SqlDbType.Int,4,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertChunk.Parameters.Add(new SqlParameter("@Data",SqlDbType.VarBinary, Int32.MaxValue,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				insertChunk.Parameters.Add(new SqlParameter("@Count",SqlDbType.Int,4,ParameterDirection.Output,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			insertChunk.Parameters["@UserName"].Value = userName;
			insertChunk.Parameters["@FileId"].Value = fileID;
			insertChunk.Parameters["@Sequence"].Value = sequence;
			insertChunk.Parameters["@Data"].Value = data;
	
			ExecuteNonQuery(insertChunk);
			// @Count is an output parameter, read after execution in the same way as @FileId in
			// InsertFile.
			count = (int)insertChunk.Parameters["@Count"].Value ;
		}
		#endregion


        #region GetFile
		/// <summary>
		/// Executes the GetFile Stored Procedure 
		/// </summary>
		public void GetFile( 
						string userName,
						string path,
						out int fileId,
						out int fileSize,
						out int chunkCount)
		{
			if (getFile == null)
			{
				BuildStoredProcedure("GetFile", out getFile);
	
				getFile.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				getFile.Parameters.Add(new SqlParameter("@Path",SqlDbType.NVarChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			getFile.Parameters["@UserName"].Value = userName;
			getFile.Parameters["@Path"].Value = path;
			
			
			//Sends the Command
			SqlDataReader reader = ExecuteReader(getFile);

			// read data 
			// With no row the procedure returned an error code, which is set only once the
			// reader is closed.
			if (!reader.Read())
			{
				reader.Close();
				throw FormatSoapException(userName, (int)getFile.Parameters["@RETURN_VALUE"].Value);
			}
			
			// Id and ChunkCount are unboxed directly, so those columns must come back as int. Size
			// goes through Convert.ToInt32, which accepts other numeric types such as bigint but
			// throws OverflowException above 2,147,483,647.
			object obj = reader["Id"];
			fileId = (int)obj;
			
			obj = reader["Size"];
			fileSize = Convert.ToInt32(obj);

			obj = reader["ChunkCount"];
			chunkCount = (int) obj;
			

			reader.Close();
		}
		#endregion


        #region GetStorageHierarchy
		/// <summary>
		/// Executes the GetStorageHierarchy Stored Procedure 
		/// </summary>
		public void GetStorageHierarchy(
							string userName,
							out string hierarchy)
		{
			if (getStorageHierarchy == null)
			{
				BuildStoredProcedure("GetStorageHierarchy", out getStorageHierarchy);
	
				getStorageHierarchy.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NVarChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			getStorageHierarchy.Parameters["@UserName"].Value = userName;
	
			// Xml reader based stored procedure
			ExecuteXMLReader(getStorageHierarchy, out hierarchy);
		}
		#endregion


        #region MoveFile
		/// <summary>
		/// Executes the MoveFile Stored Procedure 
		/// </summary>
		public void MoveFile(
						string userName,
						string source,
						string destination)
		{
			if (moveFile == null)
			{
				BuildStoredProcedure("MoveFile", out moveFile);
	
				moveFile.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				moveFile.Parameters.Add(new SqlParameter("@Source",SqlDbType.NChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				moveFile.Parameters.Add(new SqlParameter("@Destination",SqlDbType.NChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			moveFile.Parameters["@UserName"].Value = userName;
			moveFile.Parameters["@Source"].Value = source;
			moveFile.Parameters["@Destination"].Value = destination;
		
		
			// The cached command's NChar parameters are reused on each call, with only their
			// values replaced.
			ExecuteNonQuery(moveFile);
	
		}
		#endregion


        #region MoveFolder
		/// <summary>
		/// Executes the MoveFolder Stored Procedure 
		/// </summary>
		public void MoveFolder(
							string userName,
							string source,
							string destination)
		{
			if (moveFolder == null)
			{
				BuildStoredProcedure("MoveFolder", out moveFolder);
	
				moveFolder.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				moveFolder.Parameters.Add(new SqlParameter("@Source",SqlDbType.NChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				moveFolder.Parameters.Add(new SqlParameter("@Destination",SqlDbType.NChar,255,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				 
			}
	
			moveFolder.Parameters["@UserName"].Value = userName;
			moveFolder.Parameters["@Source"].Value = source;
			moveFolder.Parameters["@Destination"].Value = destination;
		
			// Errors surface through ExecuteNonQuery exactly as in MoveFile.
			ExecuteNonQuery(moveFolder);
	
		}
		#endregion


        #region GetChunk
		/// <summary>
		/// Executes the GetChunk Stored Procedure 
		/// </summary>
		public byte[] GetChunk(
							string userName,
							int	fileId,
							int lowSequence,
							int highSequence)
		{
			if (getChunk == null)
			{
				BuildStoredProcedure("GetChunk", out getChunk);
	
				getChunk.Parameters.Add(new SqlParameter("@UserName",SqlDbType.NChar,100,ParameterDirection.Input,true,((System.Byte)(0)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				getChunk.Parameters.Add(new SqlParameter("@FileId",SqlDbType.Int,4,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				getChunk.Parameters.Add(new SqlParameter("@LowSequence",SqlDbType.Int,4,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
				getChunk.Parameters.Add(new SqlParameter("@HighSequence",SqlDbType.Int,4,ParameterDirection.Input,true,((System.Byte)(10)),((System.Byte)(0)),"",DataRowVersion.Current,null));
			}
	
			getChunk.Parameters["@UserName"].Value = userName;
			getChunk.Parameters["@FileId"].Value = fileId;
			getChunk.Parameters["@LowSequence"].Value = lowSequence;
			getChunk.Parameters["@HighSequence"].Value = highSequence;
			
			object result;
			
			// exec stored procedure which returns an scalar value
			result = ExecuteScalar(getChunk);
			

			// A missing row is passed on as null, not as an empty array, so callers must check for
			// it.
			if(result != null)
				return (byte[]) result;
			else
				return null;
			
			
		}
		#endregion
	}
}
