using System.ComponentModel;
using System.Windows.Forms;

namespace Lansara.Windows.Forms.ColdStorage
{
	internal abstract class StorageServiceClient : Component, IStorageViewBuilder
	{
		protected StorageAccessControl storageAccessControl;
		protected TreeView treeView;
		protected ListView listView;
		protected string storageCompanyName;
		internal FileSystemImageList fileSystemImageList;

		protected TreeNode storageRoot;

		public abstract bool ContainsElement(IStorageElement container, IStorageElement element);
		public abstract void Refresh(bool refreshWholeTree);
		public abstract string AdjustPath(string originalPath);

		/// <summary>
		/// Add a folder to the associated service.
		/// </summary>
		/// <param name="t">The tree node to which the new folder will be added.</param>
		/// <param name="name">The name of the folder to be added.</param>
		public abstract IStorageElement AddFolder(TreeNode t, string name);
		public abstract void AddFile(string destination, string filename);

		#region Constructors

		internal StorageServiceClient(StorageAccessControl storageAccessControl, IContainer container)
		{
			this.storageAccessControl = storageAccessControl;
			// Default until a subclass sets its own name.
			storageCompanyName = "Unnamed Storage Service";
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Call only after this client has been sited in a container, since Site is read directly;
		/// until then the tree, list and image fields stay null. A name missing from the container
		/// leaves that field null rather than throwing.
		/// </summary>
		public virtual void InitializeComponent()
		{
			fileSystemImageList = (FileSystemImageList)Site.Container.Components["FileSystemImageList"];
			treeView = (TreeView)Site.Container.Components["TreeView"];
			listView = (ListView)Site.Container.Components["ListView"];
		}


		#endregion

		#region Helper methods

		/// <summary>
		/// Updates the status bar on the associated StorageAccessControl with the specified message</summary>
		/// <param name="updateText">The new status text</param>
	 	public void UpdateStatus(string updateText)
		{
			// Without a status bar the message is dropped silently.
			if (storageAccessControl.StatusBar != null)
				storageAccessControl.StatusBar.Text = updateText;
		}
		#endregion
	}
}
