/*
 * Shared support for the storage tree. Util walks up the control hierarchy to find the form that
 * should own message boxes. StorageServiceError parses the error element from a SOAP fault's
 * detail. StorageElementNode is the abstract base for storage nodes: it holds the view builder,
 * data row, tree node and list item, and derives each element's path from Scope and Name. Its
 * default operations report MethodNotImplemented. Subclasses override them and set lastErrorCode,
 * and ShowErrorDialog displays and clears any pending error.
 */
using System;
using System.Data;
using Lansara.Windows.Forms.ColdStorage.Services;
using System.Windows.Forms;
using System.Xml;
using System.Web.Services.Protocols;
using System.ComponentModel;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// Helper for locating the form that hosts a control
	/// </summary>
	class Util
	{
		/// <summary>
		/// Recurses through Parent until it reaches a Form; a control with no Form among its
		/// ancestors yields null.
		/// </summary>
		public static Form FindParentForm (Control control)
		{
			if (control is Form)
				return (Form) control;
			if (control.Parent == null)
				return null;
			return FindParentForm(control.Parent);
		}
	}

	/// <summary>
	/// Class to build SOAP error objects.
	/// </summary>
	public class StorageServiceError
	{
		private int errorType;
		private int errorCode;
		private string description;

		public int ErrorType { get { return errorType; } }
		public int ErrorCode { get { return errorCode; } }
		public string Description { get { return description; } }

		/// <summary>
		/// Reads the code, type and description attributes from the vendor-namespaced error element
		/// in the fault's detail.
		/// </summary>
		public StorageServiceError (SoapException exception)
		{
			// Read the errorCode from the exception.Detail
			if (exception.Detail == null) 
				throw exception;

			XmlNamespaceManager nsmgr = new XmlNamespaceManager (exception.Detail.OwnerDocument.NameTable);
			nsmgr.AddNamespace ("Lansara", "http://www.storage-vendor.example");
			XmlNode errNode = exception.Detail.SelectSingleNode ("Lansara:error", nsmgr);
			errorCode = System.Convert.ToInt32 (errNode.Attributes["errorCode", "http://www.storage-vendor.example"].Value);
			// Unlike the node's own fault parser, this one also reads errorType.
			errorType = System.Convert.ToInt32 (errNode.Attributes["errorType", "http://www.storage-vendor.example"].Value);
			description = errNode.Attributes["description", "http://www.storage-vendor.example"].Value;
		}
	}

	/// <summary>
	/// Base class for nodes in a windows forms tree view used to represent the storage on a StorageService.
	/// </summary>
	public abstract class StorageElementNode : IStorageElement
	{
	#region fields
		/// <summary>
		/// Stored in lastErrorCode by the default operations that subclasses have not overridden.
		/// </summary>
		public const int MethodNotImplemented = -1;
		/// <summary>
		/// Zero marks "no pending error"; ShowErrorDialog shows a message only for other values.
		/// </summary>
		public const int MethodSucceeded = 0;

		/// <summary>
		/// Flag set of allowed operations, tested with Supports; subclass constructors replace it.
		/// </summary>
		protected ElementMethods supportedMethods;
		
		protected string lastErrorDescription;
		/// <summary>
		/// Set by every operation; it stays set until ShowErrorDialog resets it.
		/// </summary>
		protected int lastErrorCode;
		protected IStorageViewBuilder viewBuilder;

		private DataRow row;
		protected TreeNode node;
		protected ListViewItem item;
	#endregion

	#region constructors
		/// <summary>
		/// Starts with no error and no supported methods; derived constructors then set their own
		/// flags.
		/// </summary>
		public StorageElementNode (IStorageViewBuilder builder, DataRow dataRow, TreeNode treeNode, ListViewItem lvi)
		{			
			viewBuilder = builder;
			row = dataRow;
			item = lvi;
			node = treeNode;
			lastErrorCode = MethodSucceeded;
			supportedMethods = ElementMethods.Nothing;
		}
		/// <summary>
		/// Leaves the row, tree node, list item and supported methods at their default values.
		/// </summary>
		public StorageElementNode (IStorageViewBuilder builder)
		{
			viewBuilder = builder;
			lastErrorCode = MethodSucceeded;
		}

	#endregion
	#region public methods
		public DataRow Row()
		{
			return row;
		}
		public Type Type()
		{
			return GetType();
		}
		/// <summary>
		/// helper method to get permission to overwrite an existing object
		/// </summary>
		/// <param name="container">target directory where operation is occuring</param>
		/// <param name="element">element to check for duplicate name</param>
		/// <returns></returns>
		public bool GetPermissionToOverwrite(IStorageElement container, IStorageElement element, string dialogTitle, string dialogPrompt)
		{
			// if it's in the directory already, prompt with permission to overwrite
			if (container.Contains(element))  
			{
				// The prompt is owned by the form that hosts the tree view.
				DialogResult result = System.Windows.Forms.MessageBox.Show(Util.FindParentForm(node.TreeView), dialogPrompt,
											dialogTitle, MessageBoxButtons.YesNo);

				if (result == DialogResult.No)
				{
					// Declining counts as success, so a later ShowErrorDialog stays silent.
					lastErrorCode = MethodSucceeded;
					return false;
				}
			}
			// True when there is no name clash or the user agreed to overwrite.
			return true;
		}

		/// <summary>
		/// True if any flag in em is enabled. For a root node with Drops and Delete, both
		/// Supports(Delete) and Supports(Delete | Copy) return true.
		/// </summary>
		public bool Supports(ElementMethods em)
		{
			return ((supportedMethods & em) > 0);
		}

		/// <summary>
		/// Name matching is left to the view builder.
		/// </summary>
		public bool Contains(IStorageElement element)
		{
			return viewBuilder.ContainsElement(this, element);
		}
		/// <summary>
		/// The default operations below do nothing, set MethodNotImplemented and return false, or
		/// null for CreateFolder.
		/// </summary>
		public virtual bool Delete()
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}
		public virtual bool Download(string destination)
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}
		public virtual bool Move(IStorageElement target)
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}
		public virtual bool Rename(string newName)
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}
		public virtual bool Copy(IStorageElement target)
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}

		public virtual IStorageElement CreateFolder(string newName)
		{
			lastErrorCode = MethodNotImplemented;
			return null;
		}
		public virtual bool AddFile(string path)
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}

		public virtual bool Select()
		{
			lastErrorCode = MethodNotImplemented;
			return false;
		}


		/// <summary>
		/// Passes false, so the view builder is not forced to reload from the service.
		/// </summary>
		public virtual void Refresh()
		{
			viewBuilder.Refresh(false);	// default = no forced refresh from coldstorage
		}

		/// <summary>
		/// Shows lastErrorDescription only if the last operation left an error code.
		/// </summary>
		public void ShowErrorDialog()
		{
			if (lastErrorCode != MethodSucceeded)
			{
				MessageBox.Show (Util.FindParentForm(node.TreeView), lastErrorDescription,
					"Storage Service Error", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				// Reset after showing so the same error is not reported twice.
				lastErrorCode = MethodSucceeded;
			}
		}
		/// <summary>
		/// An element with a list item is a file shown inside its folder's tree node, so its scope
		/// is that node's path. Without an item the tree node is the element itself, so its scope
		/// is the parent's path, or empty at the top level. The view builder then adjusts the path.
		/// </summary>
		public virtual string Scope()
		{
			string path;
			if (item != null)
				path = node.FullPath;
			else if (node.Parent != null)
				path = node.Parent.FullPath;
			else
				path = "";
			return viewBuilder.AdjustPath (path);
		}
		/// <summary>
		/// The list item's text is used when there is one, so file names come from the list view.
		/// </summary>
		public virtual string Name()
		{
			if (item != null)
				return item.Text;
			else
				return node.Text;
		}
		/// <summary>
		/// Scope "Docs" and name "a.txt" give "Docs\a.txt"; an empty scope gives just "a.txt".
		/// </summary>
		public virtual string FullPath()
		{
			string scope = Scope();
			if (scope != "")
				return scope + '\\' + Name();
			else
				return Name();
		}
	#endregion
	#region properties
		/// <summary>
		/// Settable so that a node can be tied to a different tree node after it is created.
		/// </summary>
		public TreeNode Node
		{
			get { return node; }
			set { node = value; }
		}
		public ListViewItem Item
		{
			get { return item; }
			set { item = value; }
		}
	#endregion
	}
}
