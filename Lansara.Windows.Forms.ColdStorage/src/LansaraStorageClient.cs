/*
 * Storage client that keeps the user's folder tree in a ColdStorageDataSet and mirrors it in the
 * tree view. The constructor asks the service for its name, which becomes the root node's text,
 * then loads the hierarchy. A SoapException on that first load is taken to mean no storage exists
 * yet, so it creates the storage and loads again. Refresh replaces the DataSet from
 * GetStorageHierarchy and rebuilds the folder nodes recursively, while AddFile and AddFolder patch
 * the local rows and nodes instead of reloading. Paths are compared after AdjustPath strips the
 * root's text and surrounding backslashes are trimmed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Lansara.Windows.Forms.ColdStorage.Services;
using Lansara.Windows.Forms.ServiceProxy.ColdStorage;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// Shows the signed-in user's storage on the storage service in the control's tree and list.
	/// It sites itself in the control's container as "LansaraStorageClient", creates the user's
	/// storage when there is none yet and builds the tree from the storage hierarchy.
	/// </summary>
	internal class LansaraStorageClient : StorageServiceClient
	{
		private ColdStorageWebService service;
		private ColdStorageDataSet storageDataSet;
		/// <summary>
		/// Source of temporary ids for locally added folders. It starts at 0 and is decremented
		/// before each use, giving -1, -2 and so on, and Refresh does not reset it.
		/// </summary>
		private int newFolderId;

		public LansaraStorageClient(StorageAccessControl storageAccessControl, IContainer container, string serviceUrl)
			: base(storageAccessControl, container)
		{
			// Container.Add throws if the container already holds a component with this name.
			container.Add(this, "LansaraStorageClient");
			InitializeComponent();

			service = new AuthenticatedService(storageAccessControl.LansaraLogin);
			if (serviceUrl != null)
				service.Url = serviceUrl;
			// Must come before Refresh, which names the root node after this value.
			storageCompanyName = service.GetServiceName();
			UpdateStatus("Connecting to " + storageCompanyName + "...");
			try
			{
				Refresh(true);
			}
			catch (SoapException)
			{
				UpdateStatus("Creating your storage...");
				service.CreateStorage();
				// A second failure here is not caught and reaches the caller.
				Refresh(true);
			}
		}

		public override void InitializeComponent()
		{
			base.InitializeComponent();
			listView.View = View.List;
		}

		public override string AdjustPath(string originalPath)
		{
			// Example: with root text S, the path S\Docs\Old becomes \Docs\Old, and callers then
			// trim the backslashes to get Docs\Old.
			if (storageRoot != null && originalPath.StartsWith(storageRoot.Text))
				return originalPath.Substring(storageRoot.Text.Length);
			return originalPath;
		}

		public override bool ContainsElement(IStorageElement container, IStorageElement element)
		{
			// Tree children are checked first, then the folder's file rows, because the tree built
			// here holds only folder nodes.
			foreach (TreeNode child in ((StorageElementNode)container).Node.Nodes)
				if (child.Text == element.Name())
					return true;
			ColdStorageDataSet.FolderRow folder = container.Row() as ColdStorageDataSet.FolderRow;
			if (folder != null)
				foreach (ColdStorageDataSet.FileRow file in folder.GetFileRowsByFolder_File())
					if (file.Name == element.Name())
						return true;
			return false;
		}

		public override IStorageElement AddFolder(TreeNode parentNode, string name)
		{
			DataRow parent = ((IStorageElement)parentNode.Tag).Row();
			// The decremented id keeps Folder.Id unique among added folders, and parent["Id"]
			// links the new row to its parent.
			DataRow row = storageDataSet.Folder.Rows.Add(new object[] { --newFolderId, parent["Id"], name });
			return AddFolderNode(parentNode, (ColdStorageDataSet.FolderRow)row);
		}

		/// <summary>
		/// Uploads a local file into the folder at destination: AddFile, then Upload of chunks 1 to
		/// the count the service gives.
		/// </summary>
		public override void AddFile(string destination, string filename)
		{
			FileInfo file = new FileInfo(filename);
			int chunkSize, uploadId;
			int count = service.AddFile(destination, file.Name, (int)file.Length, out chunkSize, out uploadId);
			using (FileStream stream = file.OpenRead())
			{
				// Example: if the service answers a count of 3 and a chunk size of 1000 for a
				// 2500-byte file, the parts send 1000, 1000 and 500 bytes. Read may return fewer
				// bytes than asked, so the inner loop keeps filling the chunk until it is full or
				// the file ends.
				for (int chunk = 1; chunk <= count; chunk++)
				{
					UpdateStatus(string.Format("Uploading {0}: part {1} of {2}", file.Name, chunk, count));
					byte[] buffer = new byte[chunkSize];
					int length = 0, read;
					while (length < chunkSize && (read = stream.Read(buffer, length, chunkSize - length)) > 0)
						length += read;
					// Shrinks the last, shorter chunk so only the bytes read are sent; if the file
					// ends early, an empty buffer is sent.
					Array.Resize(ref buffer, length);
					service.Upload(uploadId, chunk, length, buffer);
				}
			}

			// When the destination folder is not in the tree, the local rows are left as they are.
			TreeNode folder = FindFolderNode(storageRoot, destination.Trim('\\'));
			if (folder != null)
			{
				DataRow folderRow = ((IStorageElement)folder.Tag).Row();
				// Any older row with the same name is deleted so the folder lists the file once.
				// The new row uses the upload id as its Id.
				foreach (ColdStorageDataSet.FileRow existing in ((ColdStorageDataSet.FolderRow)folderRow).GetFileRowsByFolder_File())
					if (existing.Name == file.Name)
						existing.Delete();
				storageDataSet.File.Rows.Add(new object[] { uploadId, folderRow["Id"], file.Name, file.Length });
			}
			UpdateStatus(file.Name + " uploaded");
		}

		/// <summary>
		/// With refreshWholeTree, reloads the storage from the service and rebuilds the tree,
		/// keeping the selected folder; otherwise shows the selected folder again.
		/// </summary>
		public override void Refresh(bool refreshWholeTree)
		{
			if (!refreshWholeTree)
			{
				if (treeView.SelectedNode != null)
					((IStorageElement)treeView.SelectedNode.Tag).Select();
				return;
			}

			UpdateStatus("Loading your storage...");
			// The selected path is taken before the tree is cleared, stored as a relative path
			// without surrounding backslashes. No selection gives an empty path, which
			// FindFolderNode matches to the root.
			string selected = treeView.SelectedNode == null ? "" : AdjustPath(treeView.SelectedNode.FullPath).Trim('\\');
			ColdStorageDataSet loaded = new ColdStorageDataSet();
			loaded.ReadXml(new StringReader(service.GetStorageHierarchy()));
			// The field is replaced only after ReadXml succeeds, so a failed load leaves the
			// previous data in place.
			storageDataSet = loaded;

			// The hierarchy must contain a Folder row without ParentId; with none, indexing [0]
			// throws.
			ColdStorageDataSet.FolderRow root = (ColdStorageDataSet.FolderRow)storageDataSet.Folder.Select("ParentId IS NULL")[0];
			treeView.Nodes.Clear();
			storageRoot = new TreeNode(storageCompanyName, FileSystemImageList.FolderClosedIconIndex, FileSystemImageList.FolderOpenIconIndex);
			storageRoot.Tag = new LansaraStorageRootNode(this, root, storageRoot, null, service);
			AddFolderNodes(storageRoot, root);
			treeView.Nodes.Add(storageRoot);
			storageRoot.Expand();

			treeView.SelectedNode = FindFolderNode(storageRoot, selected) ?? storageRoot;
			UpdateStatus("");
		}

		private void AddFolderNodes(TreeNode parentNode, ColdStorageDataSet.FolderRow parent)
		{
			// Children are sorted by Name, and the filter is built from the parent's integer Id.
			foreach (ColdStorageDataSet.FolderRow row in storageDataSet.Folder.Select("ParentId = " + parent["Id"], "Name"))
				AddFolderNodes(AddFolderNode(parentNode, row).Node, row);
		}

		private LansaraFolderNode AddFolderNode(TreeNode parentNode, ColdStorageDataSet.FolderRow row)
		{
			TreeNode node = new TreeNode(row.Name, FileSystemImageList.FolderClosedIconIndex, FileSystemImageList.FolderOpenIconIndex);
			LansaraFolderNode element = new LansaraFolderNode(this, row, node, null, service);
			node.Tag = element;
			parentNode.Nodes.Add(node);
			return element;
		}

		private TreeNode FindFolderNode(TreeNode node, string path)
		{
			// The root's path adjusts to an empty string, so an empty path finds the root. The
			// search is depth first and returns the first match.
			if (AdjustPath(node.FullPath).Trim('\\') == path)
				return node;
			foreach (TreeNode child in node.Nodes)
			{
				TreeNode found = FindFolderNode(child, path);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
