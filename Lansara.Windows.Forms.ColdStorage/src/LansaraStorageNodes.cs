/*
 * Tree and list view nodes that carry out storage operations on a ColdStorageWebService and record
 * each outcome in lastErrorCode. Each operation calls the service with this node's path, then
 * updates the local data row, tree node or list item only after the call returns, and sets
 * MethodSucceeded. A SoapException is parsed by ReadSoapException into an error code and
 * description, and the method returns false or null so the caller can follow up with
 * ShowErrorDialog. The root node's path is always a backslash, folder paths come from the tree
 * node, and file paths come from Scope plus Name. Downloads write only to local paths that
 * LocalPath has confirmed lie inside the chosen destination.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Web.Services.Protocols;
using System.IO;
using System.ComponentModel;

using Lansara.Windows.Forms.ColdStorage;
using Lansara.Windows.Forms.ColdStorage.Services;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// LansaraStorageElementNode. Base class for nodes in a windows.forms tree view used to represent the 
	/// storage on a StorageService.
	/// </summary>
	public class LansaraStorageElementNode : StorageElementNode
	{
		/// <summary>
		/// The web service proxy shared by this node and every file node that Select creates from
		/// it.
		/// </summary>
		public ColdStorageWebService service;

		#region methods
		/// <summary>
		/// Tree node, list item and data row go to the base class; only the service proxy is kept
		/// here.
		/// </summary>
		public LansaraStorageElementNode (IStorageViewBuilder builder, DataRow dataRow, TreeNode treeNode, ListViewItem lvi, ColdStorageWebService swservice) :
			base (builder, dataRow, treeNode, lvi)
		{
			this.service = swservice;
		}
		/// <summary>
		/// Turns a SOAP fault into lastErrorCode and lastErrorDescription so the calling operation
		/// can return a failure value instead of throwing.
		/// </summary>
		public void ReadSoapException (SoapException ex)
		{
			// A fault with no detail element has nothing to parse, so the original exception goes
			// back to the caller.
			if (ex.Detail == null)  
				throw ex;

			try 
			{
				// Set last error code from soapexception
				XmlNamespaceManager nsmgr = new XmlNamespaceManager (ex.Detail.OwnerDocument.NameTable);
				// Binds the prefix used in the XPath below to the vendor namespace; the error
				// element and its attributes are looked up in that namespace.
				nsmgr.AddNamespace ("Lansara", "http://www.storage-vendor.example");
				XmlNode errNode = ex.Detail.SelectSingleNode ("Lansara:error", nsmgr);
				// The errorCode attribute is parsed as an integer; the description is what
				// ShowErrorDialog later displays.
				lastErrorCode = System.Convert.ToInt32 (errNode.Attributes["errorCode", "http://www.storage-vendor.example"].Value);
				lastErrorDescription = errNode.Attributes["description", "http://www.storage-vendor.example"].Value;
			}
			catch (SoapException err)
			{
				throw err;
			}
		}
		/// <summary>
		/// Creates a subfolder of this node on the service first, then adds it to the view; returns
		/// the new element, or null after a SOAP fault.
		/// </summary>
		public override IStorageElement CreateFolder(string newName)
		{
			try
			{
				service.CreateFolder (FullPath(), newName);
				lastErrorCode = MethodSucceeded;
				return viewBuilder.AddFolder (node, newName);
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return null;
			}
		}
		/// <summary>
		/// The upload of a local file into this node's folder is handed to the view builder with
		/// this node's path.
		/// </summary>
		public override bool AddFile (string path)
		{
			try
			{
				viewBuilder.AddFile(FullPath(), path);				
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
		/// <summary>
		/// Works in two steps: if this node is not the selected tree node it only selects it; if it
		/// already is, it fills the list view with its child folders and files. Returns true on
		/// every path.
		/// </summary>
		public override bool Select()
		{
			if (node != node.TreeView.SelectedNode)
				node.TreeView.SelectedNode = node;
			else
			{
				// add treeview nodes to listview
				ListView lv = (item != null) ? item.ListView : (ListView) node.TreeView.Site.Container.Components["ListView"];
				// Clearing first keeps items from a previously shown folder from staying in the
				// list.
				lv.Items.Clear();

				// The list view's Tag records which element it is showing.
				lv.Tag = node.TreeView.SelectedNode.Tag;

				// add child nodes to listview
				foreach (TreeNode n in node.Nodes)
				{
					// Child folders get the closed-folder icon and reuse the tree node's Tag, so a
					// list item maps back to the same element object.
					ListViewItem lvi = new ListViewItem (n.Text, FileSystemImageList.FolderClosedIconIndex);
					lvi.Tag = n.Tag;
					lv.Items.Add (lvi);
				}

				if (Row() != null)	// null when viewing remote site in a non-coldstorage service
				{
					// add dataset rows (files) to listview
					ColdStorageDataSet.FolderRow folderRow = (ColdStorageDataSet.FolderRow) Row();
					// Each file row is reached through the folder-to-file relation of the typed
					// data set.
					DataRow[] filerows = folderRow.GetFileRowsByFolder_File();
					// The image list picks each file's icon by its name.
					FileSystemImageList imageList = (FileSystemImageList) node.TreeView.Site.Container.Components ["FileSystemImageList"];
					foreach (DataRow r in filerows)
						if (!r.IsNull(0))
						{
							ColdStorageDataSet.FileRow fr = (ColdStorageDataSet.FileRow) r;
							ListViewItem lvi = new ListViewItem(fr.Name, imageList[fr.Name]);
							
							// Each file item gets its own LansaraFileNode, tied to the selected
							// folder node and to this list item, and sharing this node's service.
							lvi.Tag = new LansaraFileNode (viewBuilder, fr, node.TreeView.SelectedNode, lvi, service);
							lv.Items.Add (lvi);
						}
				}
				else
					viewBuilder.Refresh(false);
			}
			// The result is always true; only the inner helpers can change the error state.
			return true;
		}
		#endregion
	}
	/// <summary>
	/// Derived class that handles storageservice application delete
	/// </summary>
	public class LansaraStorageRootNode : LansaraStorageElementNode
	{
		/// <summary>
		/// The root accepts drops and can be deleted; no other operations are enabled.
		/// </summary>
		public LansaraStorageRootNode (IStorageViewBuilder builder, DataRow dataRow, TreeNode treeNode, ListViewItem lvi, ColdStorageWebService swservice) : 
			base (builder, dataRow, treeNode, lvi, swservice)
		{
			supportedMethods = ElementMethods.Drops | ElementMethods.Delete;
		}

		/// <summary>
		/// Deletes the whole storage after a confirmation. Answering No returns false and leaves
		/// lastErrorCode as it was.
		/// </summary>
		public override bool Delete()
		{
			try
			{
				DialogResult result = System.Windows.Forms.MessageBox.Show (Util.FindParentForm(node.TreeView), "Are you sure you want to delete your storage?",
											"Confirm Storage Delete", MessageBoxButtons.YesNo);
				if (result == DialogResult.No)
				{
					return false;
				}
				// The tree node is removed only after the service call succeeds, so a fault leaves
				// the view unchanged.
				service.DeleteStorage();
				Node.Remove();
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}		
		}
		/// <summary>
		/// The root's path is a single backslash, whatever text its tree node shows.
		/// </summary>
		public override string FullPath()
		{
			return @"\";
		}
		/// <summary>
		/// Unlike the base class, the root forces a full refresh from the service.
		/// </summary>
		public override void Refresh()
		{
			viewBuilder.Refresh(true);
			lastErrorCode = MethodSucceeded;
		}
	}
	/// <summary>
	/// Derived class that handles storageservice folder delete
	/// </summary>
	public class LansaraFolderNode : LansaraStorageElementNode
	{
		/// <summary>
		/// Folders enable every operation.
		/// </summary>
		public LansaraFolderNode (IStorageViewBuilder builder, DataRow dataRow, TreeNode treeNode, ListViewItem lvi, ColdStorageWebService swservice) : 
			base (builder, dataRow, treeNode, lvi, swservice)
		{
			supportedMethods = ElementMethods.All;
		}

		/// <summary>
		/// Built from the tree node's own path, adjusted by the view builder, rather than from
		/// Scope and Name.
		/// </summary>
		public override string FullPath()
		{
			lastErrorCode = MethodSucceeded;
			return viewBuilder.AdjustPath (node.FullPath);
		}
		/// <summary>
		/// Copy folder on StorageService
		/// </summary>
		public override bool Copy(IStorageElement target)
		{
			// Asks the user only when the target already contains an element matching this folder;
			// No aborts the copy.
			if (!GetPermissionToOverwrite (target, 	this, 
				"Confirm Folder Overwrite",
				"The desination folder already contains a folder with the same name as the folder being copied. Do you wish to overwrite the folder and its contents?"))
				return false;		// no permission to overwrite, return without doing anything

			try
			{
				// Copies on the service by source and target paths; the view is not updated here.
				service.CopyFolder (FullPath(), target.FullPath());
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
		/// <summary>
		/// Create folder locally as Destination for Download
		/// </summary>
		public override bool Download(string destination)
		{
			// Only creates the local directory for this folder inside the destination; the service
			// is not called.
			try
			{
				Directory.CreateDirectory (LocalPath (destination, Name()));
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
		/// <summary>
		/// Joins destination and name, normalizes both with GetFullPath, and requires the result to
		/// lie strictly inside the destination. With destination C:\dl, "a.txt" gives C:\dl\a.txt
		/// and passes; "..\x" resolves to C:\x, fails the prefix test and throws IOException.
		/// </summary>
		private static string LocalPath (string destination, string name)
		{
			string folder = Path.GetFullPath (destination + '\\');
			string path = Path.GetFullPath (destination + '\\' + name);
			// The length test also rejects names that resolve to the destination itself, such as
			// an empty name or ".".
			if (path.Length <= folder.Length || !path.StartsWith (folder, StringComparison.OrdinalIgnoreCase))
				throw new IOException (string.Format ("The name '{0}' does not denote an item inside '{1}'.", name, destination));
			return path;
		}
		/// <summary>
		/// Move folder on StorageService
		/// </summary>
		public override bool Move(IStorageElement target)
		{
			// Same confirmation step as Copy; No returns false without moving anything.
			if (!GetPermissionToOverwrite (target, 
				this, 
				"Confirm Folder Overwrite",
				"The desination folder already contains a folder with the same name as the folder being moved. Items with the same name will be overwritten. Do you wish to continue?"))
				return false;		// no permission to overwrite, return without doing anything

			try
			{
				service.MoveFolder (FullPath(), target.FullPath());
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
		/// <summary>
		/// Rename folder on StorageService
		/// </summary>
		public override bool Rename(string newName)
		{
			try
			{
				// The service rename runs first, so the local updates below happen only after it
				// succeeds.
				service.RenameFolder (FullPath(), newName);

				// update node, item, and row
				if (Row() != null)
					((ColdStorageDataSet.FolderRow) Row()).Name = newName;
				// Row, tree node and list item are updated together so the view shows the new name
				// without reloading from the service.
				node.Text = newName;
				if (item != null)
					item.Text = newName;

				// Folders do not override Refresh, so this is the base non-forced refresh.
				Refresh();
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}

		/// <summary>
		/// delete folder on StorageService
		/// </summary>
		/// <returns></returns>
		public override bool Delete()
		{	
			// Asks for confirmation before any service call; No returns false.
			DialogResult result = System.Windows.Forms.MessageBox.Show (Util.FindParentForm(node.TreeView), 
										string.Format ("Are you sure you want to delete the folder '{0}'?", Name()),
										"Confirm Folder Delete", MessageBoxButtons.YesNo);
			if (result == DialogResult.No)
			{
				return false;
			}

			try
			{
				// The service delete runs first; the data row and tree node are removed only after
				// it succeeds.
				service.DeleteFolder (FullPath());

				if (Row() != null)		// null when viewing remote site in a non-coldstorage service
					Row().Delete();
				if (Node == Node.TreeView.SelectedNode)	// deleting selected node, clear listview and move to root
				{
					if (Item != null)
						Item.ListView.Clear();					
					// Selection moves to the first top-level tree node.
					Node.TreeView.SelectedNode = Node.TreeView.Nodes [0];
				}

				Node.Remove();
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
	}

	/// <summary>
	/// Derived class that handles storageservice file delete
	/// </summary>
	public class LansaraFileNode : LansaraStorageElementNode
	{
		/// <summary>
		/// Files can be dragged, moved, copied, renamed, downloaded and deleted; Drops is not among
		/// their flags.
		/// </summary>
		public LansaraFileNode (IStorageViewBuilder builder, DataRow dataRow, TreeNode treeNode, ListViewItem lvi, ColdStorageWebService swservice) : 
			base (builder, dataRow, treeNode, lvi, swservice)
		{
			supportedMethods =  ElementMethods.Drag | ElementMethods.Move | ElementMethods.Copy
				| ElementMethods.Rename | ElementMethods.Download | ElementMethods.Delete;
		}
		/// <summary>
		/// Copy file on StorageService
		/// </summary>
		public override bool Copy(IStorageElement target)
		{
			// Asks the user only when the target folder already contains this file.
			if (!GetPermissionToOverwrite (target, 
				this, 
				"Confirm File Overwrite",
				"The desination folder already contains a file with the same name as the file being copied. Do you wish to overwrite the file?"))
				return false;		// no permission to overwrite, return without doing anything

			try
			{
				// Copies on the service into the target folder's path; the view is not updated
				// here.
				service.CopyFileToFolder (FullPath(), target.FullPath());
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}

		/// <summary>
		/// Download to folder on StorageService
		/// </summary>
		public override bool Download(string destination)
		{
			// Starts as null so the finally block closes the stream only if File.Create succeeded.
			FileStream fs = null;
			try
			{
				// File.Create replaces any existing file at the checked local path.
				fs = File.Create (LocalPath (destination, Name()));
				int count, downloadID;

				// The service returns the packet count and a download id, and packets are then
				// requested by index starting at 1. With maxPackets 3, packets 1, 2 and 3 are
				// fetched in that order; with 0 the file is left empty.
				int maxPackets = service.DownloadFile (FullPath(), out downloadID);
				for (int i = 1; i <= maxPackets; i++)
				{
					byte[] bytes = service.Download (downloadID, i, out count);
					// Only the first count bytes of each packet are written.
					fs.Write (bytes, 0, count);
				}
				lastErrorCode = MethodSucceeded;

				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
			finally
			{
				// The stream is closed even after a fault; a download that fails partway leaves
				// the bytes already written in the file.
				if (fs != null)
					fs.Close();
			}
		}
		/// <summary>
		/// Same containment check as the folder version: the name must resolve strictly inside
		/// destination, or IOException is thrown.
		/// </summary>
		private static string LocalPath (string destination, string name)
		{
			string folder = Path.GetFullPath (destination + '\\');
			string path = Path.GetFullPath (destination + '\\' + name);
			if (path.Length <= folder.Length || !path.StartsWith (folder, StringComparison.OrdinalIgnoreCase))
				throw new IOException (string.Format ("The name '{0}' does not denote an item inside '{1}'.", name, destination));
			return path;
		}

		/// <summary>
		/// Move file on StorageService
		/// </summary>
		public override bool Move(IStorageElement target)
		{
			// Asks before overwriting; No returns false without moving anything.
			if (!GetPermissionToOverwrite (target, 
				this, 
				"Confirm File Overwrite",
				"Files in the destination folder have the same name as files being copied. Files with the same name will be overwritten. Do you wish to continue?"))
				return false;		// no permission to overwrite, return without doing anything

			try
			{
				// Moves on the service from this file's path into the target folder's path.
				service.MoveFile (FullPath(), target.FullPath());
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
		/// <summary>
		/// Rename file on StorageService
		/// </summary>
		public override bool Rename(string newName)
		{
			try
			{
				// After the service rename, only the typed file row's Name is changed locally.
				service.RenameFile (FullPath(), newName);
				((ColdStorageDataSet.FileRow) Row()).Name = newName;

				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}
		/// <summary>
		/// Delete file from StorageService
		/// </summary>
		public override bool Delete()
		{
			// Unlike folder delete, answering No here also resets lastErrorCode to success.
			DialogResult result = System.Windows.Forms.MessageBox.Show (Util.FindParentForm(node.TreeView), 
				string.Format ("Are you sure you want to delete the file '{0}'?", Name()),
				"Confirm File Delete", MessageBoxButtons.YesNo);
			if (result == DialogResult.No)
			{
				lastErrorCode = MethodSucceeded;
				return false;
			}
			
			try
			{
				// Service delete first; the data row and list item are removed only after it
				// succeeds.
				service.DeleteFile (FullPath());
				Row().Delete();	// always has data row
				Item.Remove();		// always has list view item

				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}

		/// <summary>
		/// creates the folder in the directory that contains this file
		/// </summary>
		/// <param name="newName"></param>
		/// <returns></returns>
		public override IStorageElement CreateFolder(string newName)
		{
			// Scope is the folder that holds this file, so the new folder becomes a sibling of the
			// file, added under the same tree node.
			try
			{
				service.CreateFolder (Scope(), newName);
				lastErrorCode = MethodSucceeded;
				return viewBuilder.AddFolder (node, newName);
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return null;
			}
		}
		/// <summary>
		/// adds the file to the directory that contains this file
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public override bool AddFile (string path)
		{
			// The upload goes to the folder that holds this file rather than to a path built from
			// the file's own name.
			try
			{
				viewBuilder.AddFile(Scope(), path);				
				lastErrorCode = MethodSucceeded;
				return true;
			}
			catch (SoapException ex)
			{
				ReadSoapException (ex);
				return false;
			}
		}

		/// <summary>
		/// Selecting a file changes nothing and always reports success.
		/// </summary>
		public override bool Select()
		{
			lastErrorCode = MethodSucceeded;
			return true;
		}
	}
}
