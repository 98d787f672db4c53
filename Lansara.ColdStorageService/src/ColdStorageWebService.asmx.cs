namespace Lansara.ColdStorageService
{
	using System;
	using System.Configuration;
	using System.Data;
	using System.IO;
	using System.Web;
	using System.Web.Security;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using Lansara.Security.Account;

	/// <summary>
	/// Summary description for ColdStorageWebService
	/// </summary>
	[WebService(Namespace="http://www.storage-service.example/ColdStorage/")]
	public class ColdStorageWebService : WebService
	{
		#region defines
		public const int MaxFilesPerDirectory = 1024;

		public const int MaxPathLength = 255;
		#endregion

		#region members

		#region members

		private const string serviceName = "LANSARA ColdStorage Service";

		/// <summary>
		/// these error codes are for this subsytem
		///	so 9000's is probably not GLOBALLY unique, just package unique
		///	it would take a huge FX to fix that with error codes vs path/class names
		///	this is probably good enough
		/// </summary>
		public const int StorageWebServiceBaseError = 9000;

		/// <summary>
		/// cannot have two slashes in a row, which means an empty path for a name.
		///	this is because we don't allow partial paths
		///	a filepath/foldername is either relative to the user root of the server
		///		this is denoted by '\'
		///	or it is missing the beginning '\' and is relative to a passed in parent
		///		this usually involves CopyFile/Folder() and MoveFile/Folder()
		/// we do NOT allow something like: CopyFile(@"NewFolder/file.txt", @"\..")
		/// we do NOT allow double slashes.  they are too valuable for webservice paths (http://)
		///		which the filepath/foldernames are supposed to work with.
		/// </summary>
		public const int NoDoubleSlashesError = StorageWebServiceBaseError + 100;

		/// <summary>
		/// the file name or folder name cannot contain slashes
		/// the path will build up slashes based upon the depth in the heirarchy
		///	the file names and folder names cannot be parsed paths
		///	they must be one dir and one name
		///	slashes will mess up the path building
		/// </summary>
		public const int NoSlashesAllowedError = StorageWebServiceBaseError + 110;

		/// <summary>
		/// opposite of file.io, these should be more general purpose
		///	since this validation is encapsulated
		/// I'm leaving the char codes in the method body b/c then this
		///	is read and validated by eye.  having another array somewhere
		///	is somewhat error prone
		/// </summary>
		public const int InvalidCharactersError = StorageWebServiceBaseError + 120;

		/// <summary>
		/// another reactive measure b/c I got into a recursive pickle
		///	when the exception handler was screwed up and the exception
		///	would propagate forever
		///	if we have an unexpected error, its usually in the database anyhow
		///	so just report it with a (hopefully) more helpful error
		/// </summary>
		public const int UnexpectedError = StorageWebServiceBaseError + 140;

		/// <summary>
		/// fairly obvious.  so far, this is only done hardcoded.
		///	this is actually a limit of the file system itself
		///	and i've tried normal and anomalous tests to see
		///	if that was true.  NT4 and 2000 are limited to 256
		///	regardless of the path itself.
		/// I'm ignoring the length restrictions on chars like ':'
		///	in other drive delimiters in favor of getting the fields
		///	longer.  key fields in the DB are also
		///	healthy at 255 chars.
		/// </summary>
		public const int PathTooLongError = StorageWebServiceBaseError + 160;

		/// <summary>
		/// if a folder name is like ' ', 
		///	then this is an invalid folder name since it
		///	will trim to empty string
		/// 
		/// Also, NOTE: some paths are allowed to be empty,
		///	so BE CAREFUL in implementing this function where path's are
		///	in the interface definition vs folderNames
		/// </summary>
		public const int NoNullStringError= StorageWebServiceBaseError + 180;

		public const int InvalidDestinationFolder = StorageWebServiceBaseError + 200;
		#endregion

		/// <summary>
		/// Storage content mapper
		/// </summary>
		private StorageDB storageDB;

		#endregion //members

		#region constructor

		public ColdStorageWebService()
		{
			string DSN = ConfigurationSettings.AppSettings["DSN"];
			storageDB = new StorageDB(DSN);
		}
		#endregion //constructor

		#region methods

		#region initialization

		private void InitializeComponent()
		{
		}

		#endregion

		private string AppendName(string parentFolderName, string newChildName )
		{
			if( parentFolderName.Length == 0 )
				parentFolderName = @"\";

			string newString;

			if( parentFolderName[parentFolderName.Length-1] != '\\' )
				newString = parentFolderName +@"\"+ newChildName;
			else
				newString = parentFolderName + newChildName;

			if( newString.Length > MaxPathLength )
				throw FormatError( PathTooLongError, new PathTooLongException() );//"New Parent name is too long" );

			return newString;
		}

		private void ValidateNameFormat( ref string name, NameValidationMode mode )
		{
			name = name.TrimEnd( @"\".ToCharArray() );
			name = name.Trim();

			if( name.Length > MaxPathLength )
				throw FormatError( PathTooLongError, new PathTooLongException() );//"New Parent name is too long" );

			/// a single "\" which was kept might have been passed in for an empty path.
			switch( name.Length )
			{
				//EmptyStrings or Single Character Strings
				case 0: if( ( mode & NameValidationMode.AllowEmptyString ) == NameValidationMode.Default ) 
							throw FormatError( NoNullStringError, new NoNullAllowedException() ); 
						break;
				case 1:	if( name[0] == '\\' && ( mode & NameValidationMode.AllowSlashes ) != NameValidationMode.Default ) 
							name = name.Remove( 0, 1 );
						if( name == " " )
							throw FormatError( NoNullStringError, new FormatException() ); 
						break;

				//Strings with more than one char
				default:
					//check for bad characters
					bool canSetLastChar = true;
					char lastChar = '\0';
					foreach( char c in name )
					{
						switch( c )
						{
							case '/' : 
							case '*' :
							case '"' :
							case '<' :
							case '>' :
							case '?' :
							case '|' :
							case ':' : throw FormatError( InvalidCharactersError, new FormatException() ); 
							case ' ' : break;
							case '\\' : if( ( mode & NameValidationMode.AllowSlashes ) != NameValidationMode.Default ) 
										{
											if( lastChar == '\\' )
												throw FormatError( NoDoubleSlashesError, new ArgumentException() );
											if( !canSetLastChar ) //cannot have two slashes in a row, "\\"
												throw FormatError( NoNullStringError, new FormatException() ); 
											canSetLastChar = false;
											break;
										}
										else
											throw FormatError( NoSlashesAllowedError, new FormatException() ); 
							default: canSetLastChar = true; 
									break;
						}
						lastChar = c;
					}
					if( !canSetLastChar )//cannot have two slashes in a row, "\\"
						throw FormatError( NoNullStringError, new FormatException() ); 
					break;
			}
		}

		/// <summary>
		/// FILE:\\ and FILE:/ are directory roots, this
		///	will not allow them to be used with Copy/Move
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		/// <returns></returns>
		private bool IsSubFolder( string source, string destination )
		{
			string sourceDirectory = Path.GetDirectoryName( source );

			if( sourceDirectory == destination )
				return true;
			else if( destination.Length < source.Length )
				return false;
			else if( destination.Length > source.Length && destination[source.Length] != '\\' )
				return false;
			else
			{
				string destinationSubString = destination.Substring(0,source.Length);
				if( source != destinationSubString )
					return false;
				else
					return true;
			}
		}


		/// <summary>
		/// Identify the requesting user.
		/// </summary>
		private void AuthenticateUser( out string userName )
		{
			if( User.Identity is LansaraIdentity )
				userName = User.Identity.Name;
			else if( User.Identity is PassportIdentity )
			{
				PassportIdentity id = (PassportIdentity)User.Identity;
				userName = id.Name;
			}
			else
			{
				try
				{
					userName = User.Identity.Name;
					if( userName == "" )
						throw new Exception( "Invalid user" );
				}
				catch
				{
					throw new Exception( "Invalid user" );
				}
			}
		}

		/// <summary>
		/// Identify the requesting user along with language and e-mail.
		/// </summary>
		private void AuthenticateUser( out string userName, out int languageId, out string email )
		{
			AuthenticateUser( out userName );

			if( User.Identity is LansaraIdentity )
			{
				LansaraIdentity id = (LansaraIdentity)User.Identity;
				languageId = Convert.ToInt32( id.GetProfileObject("Lang_Preference") );
				email = id.GetProfileObject("PreferredEmail").ToString();
			}
			else if( User.Identity is PassportIdentity )
			{
				PassportIdentity id = (PassportIdentity)User.Identity;
				languageId = Convert.ToInt32( id.GetProfileObject("Lang_Preference") );
				email = id.GetProfileObject("PreferredEmail").ToString();
			}
			else
			{
				languageId = 1033;
				email = "test@storage-service.example";
			}
		}

		private SoapException FormatError( int errorCode, Exception e  )
		{
			string userName;
			AuthenticateUser( out userName );
			return storageDB.FormatSoapException( userName, errorCode, e );
		}

		#endregion //methods

		#region web methods


		[WebMethod]
		public string GetServiceName() => serviceName;

		#region directory methods

		[WebMethod]
		public void CreateStorage()
		{
			try
			{
				string userName;
				int languageId;
				string email;

				AuthenticateUser( out userName, out languageId, out email );

				int storageSize = 4000000;

				storageDB.InsertStorage( userName, languageId, storageSize, email );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void DeleteStorage()
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				storageDB.DeleteStorage( userName );
			}
			catch( SoapException se  )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void CreateFolder( string parentFolder, string newFolderName )
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref newFolderName, NameValidationMode.Default );
				ValidateNameFormat( ref parentFolder, 
					NameValidationMode.AllowSlashes | NameValidationMode.AllowEmptyString ); 

				if( parentFolder.Length == 0 ) 
					parentFolder = "";

				if( newFolderName.Length + parentFolder.Length + 1 > MaxPathLength )
					throw FormatError( PathTooLongError, new PathTooLongException() );//"New Parent name is too long" );

				storageDB.InsertFolder( userName, parentFolder, newFolderName );	
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void DeleteFolder( string folderName )
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref folderName, NameValidationMode.AllowSlashes );

				storageDB.DeleteFolder( userName, folderName );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}


		#endregion // directory methods

		#region file methods

		[WebMethod]
		public void DeleteFile( string fileName )
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref fileName, NameValidationMode.AllowSlashes );

				storageDB.DeleteFile( userName, fileName );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void RenameFolder( string oldName, string newName )
		{
			try
			{
				if( oldName != newName )
				{
					string userName;
					AuthenticateUser( out userName );

					ValidateNameFormat( ref oldName, NameValidationMode.AllowSlashes );
					ValidateNameFormat( ref newName, NameValidationMode.Default );

					storageDB.RenameFolder( userName, oldName, newName );
				}
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void RenameFile( string oldName, string newName )
		{
			try
			{
				if( oldName != newName )
				{
					string userName;
					AuthenticateUser( out userName );

					ValidateNameFormat( ref oldName, NameValidationMode.AllowSlashes );
					ValidateNameFormat( ref newName, NameValidationMode.Default );

					storageDB.RenameFile( userName, oldName, newName );
				}
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}
		/// <summary>
		/// Copies an entire source folder path, including all files and subfolders,
		///	to the destination folder path.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		[WebMethod]
		public void CopyFolder( string source, string destination ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref source, NameValidationMode.AllowSlashes );
				ValidateNameFormat( ref destination, 
									NameValidationMode.AllowSlashes | NameValidationMode.AllowEmptyString );

				if( IsSubFolder( source, destination ) )
					throw FormatError( InvalidDestinationFolder, new FormatException() );

				storageDB.CopyFolder( userName, source, destination );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void CopyFile( string source, string destination ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref source, NameValidationMode.AllowSlashes );
				ValidateNameFormat( ref destination, NameValidationMode.AllowSlashes );

				storageDB.CopyFile( userName, source, destination );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void CopyFileToFolder( string sourceFile, string destinationFolder ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref sourceFile, NameValidationMode.AllowSlashes );
				ValidateNameFormat( ref destinationFolder, 
									NameValidationMode.AllowSlashes | NameValidationMode.AllowEmptyString );

				storageDB.CopyFileToFolder( userName, sourceFile, destinationFolder );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}


		[WebMethod]
		public void MoveFolder( string source, string destination )
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref source, NameValidationMode.AllowSlashes );
				ValidateNameFormat( ref destination, 
					NameValidationMode.AllowSlashes | NameValidationMode.AllowEmptyString );

				if( IsSubFolder( source, destination ) )
					throw FormatError( InvalidDestinationFolder, new FormatException() );

				storageDB.MoveFolder( userName, source, destination );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void MoveFile( string source, string destination ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				ValidateNameFormat( ref source, NameValidationMode.AllowSlashes );
				ValidateNameFormat( ref destination, 
									NameValidationMode.AllowSlashes | NameValidationMode.AllowEmptyString );

				if( Path.GetDirectoryName(source) != destination )
					storageDB.MoveFile( userName, source, destination );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		/// <summary>
		/// this method adds a file.  Right after that, it returns
		///	the number of chunks needed to transfer that file via a soap fileUpload
		///	So we return the UploadChunkCount, UploadChunkSize, and UploadID for use in
		///	the Upload() method.
		/// </summary>
		/// <param name="destination"></param>
		/// <param name="filename"></param>
		/// <param name="fileSize"></param>
		/// <param name="uploadCount">size needed for upload buffer</param>
		/// <param name="uploadChunkSize">chunk size needed for Upload() calls</param>
		/// <param name="uploadID">needed to finish(delete) this upload session</param>
		[WebMethod]
		public void AddFile( string destination, string filename, int fileSize, out int uploadCount, out int uploadChunkSize, out int uploadID ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				//AddFile might get called w/ '\', but local destination does not have a slash in it's default folder
				ValidateNameFormat( ref destination, NameValidationMode.AllowSlashes | NameValidationMode.AllowEmptyString );
				ValidateNameFormat( ref filename, NameValidationMode.Default );
				if( destination.Length + filename.Length + 1 > MaxPathLength ) //for the extra path delim char
					throw FormatError( PathTooLongError, new PathTooLongException() );//"New Parent name is too long" );

				int chunkSize = Convert.ToInt32(ConfigurationSettings.AppSettings["ChunkSize"]);

				// Calculate how many chunks required to store the file
				int amt = fileSize / chunkSize + (fileSize % chunkSize > 0 ? 1 : 0);

				// Extract the user host
				string host = Context.Request.UserHostAddress.ToString() ;

				// Load parameters back to user
				uploadCount = amt;
				uploadChunkSize = chunkSize;

				storageDB.InsertFile( userName, destination, filename, fileSize, host, uploadCount, out uploadID );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}


		/// <summary>
		/// returns the remaining uploadcount before the upload was completed, or 0 if it was completed
		/// </summary>
		/// <param name="uploadID"></param>
		/// <param name="chunkID"></param>
		/// <param name="chunkSize"></param>
		/// <param name="dataBuffer"></param>
		[WebMethod]
		public int Upload( int uploadID, int chunkID, int chunkSize, byte[] dataBuffer ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				int remainingCount;
				storageDB.InsertChunk(userName, uploadID, chunkID, dataBuffer, out remainingCount );
				return remainingCount;
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public void DownloadFile( string fileName, out int downloadChunkCount, out int downloadId ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				int fileSize;

				storageDB.GetFile( userName, fileName, out downloadId, out fileSize, out downloadChunkCount );
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		[WebMethod]
		public byte[] Download( int downloadID, int downloadChunkId, out int downloadChunkSize ) 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				byte[] returnChunk = storageDB.GetChunk( userName, downloadID, downloadChunkId, downloadChunkId );
				downloadChunkSize  = returnChunk.Length;
				return returnChunk;
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}
#endregion

		[WebMethod]
		public string GetStorageHierarchy() 
		{
			try
			{
				string userName;
				AuthenticateUser( out userName );

				string xmlStructure;
				storageDB.GetStorageHierarchy( userName, out xmlStructure );

				return xmlStructure;
			}
			catch( SoapException se )
			{
				throw se;
			}
			catch( Exception ex )
			{
				throw FormatError( UnexpectedError, ex );
			}
		}

		#endregion

		[Flags]
		public enum NameValidationMode : int
		{
			Default = 0,
			AllowSlashes = 1,
			AllowEmptyString = 2,
		}
	}
}
