/*
 * A user control for browsing a storage service: a folder tree on the left and a list view on the
 * right, with rename, delete, new folder, upload, download and drag-and-drop. Each tree node and
 * list item carries an IStorageElement in its Tag, and the handlers cast that Tag, call the
 * element, then refresh the element or the views. The control follows a LansaraLogin: after a
 * successful login it builds a LansaraStorageClient on the UI thread, and on logout it drops that
 * client, clears both views and disables itself. The highlightedNode field links mouse clicks in
 * the tree to the tree's menu commands and key commands.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.IO;

using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Configuration;
using System.Runtime.InteropServices;

using Lansara.Security;

namespace Lansara.Windows.Forms.ColdStorage
{
	public class StorageAccessControl : System.Windows.Forms.UserControl
	{
		private LansaraLogin login;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.TreeView treeView1;
		/// <summary>
		/// Node that the tree menu and tree key commands act on; set by OnMouseDown and
		/// RefreshListView, cleared after a successful DeleteItem.
		/// </summary>
		private System.Windows.Forms.TreeNode highlightedNode;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ListView listView1;
		private FileSystemImageList fileSystemImageList;
		private System.Windows.Forms.ContextMenu treeViewContextMenu;
		private System.Windows.Forms.MenuItem renameTVMenuItem;
		private System.Windows.Forms.MenuItem deleteTVMenuItem;
		private System.Windows.Forms.ContextMenu listViewContextMenu;
		private System.Windows.Forms.MenuItem newTVMenuItem;
		private System.Windows.Forms.MenuItem newFolderTVMenuItem;
		private System.Windows.Forms.MenuItem renameMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem downloadMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.OpenFileDialog SelectFilesDialog;
		private System.Windows.Forms.MenuItem uploadFileTVMenuItem;
		private System.Windows.Forms.MenuItem menuItemSeperatorTV1;
		private System.Windows.Forms.MenuItem menuItemSeperatorTV2;
		/// <summary>
		/// Owns the image list, both views and the storage client, so disposing the control
		/// disposes all of them together.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StorageAccessControl()
		{
			InitializeComponent();
			
			// The image list is built here, after InitializeComponent, because that call is what
			// creates the components container it joins.
			fileSystemImageList = new FileSystemImageList(components);

			treeView1.ImageList = fileSystemImageList.SmallImageList;
			listView1.SmallImageList = fileSystemImageList.SmallImageList;
			listView1.LargeImageList = fileSystemImageList.LargeImageList;
			// Registering the views by name lets anything holding the container look them up as
			// "TreeView" and "ListView".
			components.Add(treeView1, "TreeView");
			components.Add(listView1, "ListView");
		}
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			if( disposing && components != null )
				components.Dispose();
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.downloadMenuItem = new System.Windows.Forms.MenuItem();
			this.renameMenuItem = new System.Windows.Forms.MenuItem();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.treeViewContextMenu = new System.Windows.Forms.ContextMenu();
			this.newTVMenuItem = new System.Windows.Forms.MenuItem();
			this.newFolderTVMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItemSeperatorTV1 = new System.Windows.Forms.MenuItem();
			this.uploadFileTVMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItemSeperatorTV2 = new System.Windows.Forms.MenuItem();
			this.deleteTVMenuItem = new System.Windows.Forms.MenuItem();
			this.renameTVMenuItem = new System.Windows.Forms.MenuItem();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.listView1 = new System.Windows.Forms.ListView();
			this.listViewContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.SelectFilesDialog = new System.Windows.Forms.OpenFileDialog();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// downloadMenuItem
			// 
			this.downloadMenuItem.Index = 0;
			this.downloadMenuItem.Text = "Down&load";
			this.downloadMenuItem.Click += new System.EventHandler(this.OnDownload);
			// 
			// renameMenuItem
			// 
			this.renameMenuItem.Index = 3;
			this.renameMenuItem.Text = "Rena&me";
			this.renameMenuItem.Click += new System.EventHandler(this.OnRenameMenuItem);
			// 
			// treeView1
			// 
			this.treeView1.AllowDrop = true;
			this.treeView1.ContextMenu = this.treeViewContextMenu;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeView1.ImageIndex = -1;
			this.treeView1.LabelEdit = true;
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(121, 360);
			this.treeView1.TabIndex = 0;
			this.treeView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.treeView1.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
			this.treeView1.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView1_AfterLabelEdit);
			this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
			this.treeView1.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeview1_BeforeLabelEdit);
			this.treeView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			// 
			// treeViewContextMenu
			// 
			this.treeViewContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.newTVMenuItem,
																								 this.menuItemSeperatorTV1,
																								 this.uploadFileTVMenuItem,
																								 this.menuItemSeperatorTV2,
																								 this.deleteTVMenuItem,
																								 this.renameTVMenuItem});
			this.treeViewContextMenu.Popup += new System.EventHandler(this.treeViewContextMenu_Popup);
			// 
			// newTVMenuItem
			// 
			this.newTVMenuItem.Index = 0;
			this.newTVMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.newFolderTVMenuItem});
			this.newTVMenuItem.Text = "&New";
			// 
			// newFolderTVMenuItem
			// 
			this.newFolderTVMenuItem.Index = 0;
			this.newFolderTVMenuItem.Text = "&Folder";
			this.newFolderTVMenuItem.Click += new System.EventHandler(this.newFolderTVMenuItem_Click);
			// 
			// menuItemSeperatorTV1
			// 
			this.menuItemSeperatorTV1.Index = 1;
			this.menuItemSeperatorTV1.Text = "-";
			// 
			// uploadFileTVMenuItem
			// 
			this.uploadFileTVMenuItem.Index = 2;
			this.uploadFileTVMenuItem.Text = "&Upload File...";
			this.uploadFileTVMenuItem.Click += new System.EventHandler(this.uploadFileMenuItem_Click);
			// 
			// menuItemSeperatorTV2
			// 
			this.menuItemSeperatorTV2.Index = 3;
			this.menuItemSeperatorTV2.Text = "-";
			// 
			// deleteTVMenuItem
			// 
			this.deleteTVMenuItem.Index = 4;
			this.deleteTVMenuItem.Text = "&Delete";
			this.deleteTVMenuItem.Click += new System.EventHandler(this.deleteTVMenuItem_Click);
			// 
			// renameTVMenuItem
			// 
			this.renameTVMenuItem.Index = 5;
			this.renameTVMenuItem.Text = "Rena&me";
			this.renameTVMenuItem.Click += new System.EventHandler(this.OnRenameMenuItem);
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Index = 2;
			this.deleteMenuItem.Text = "&Delete";
			this.deleteMenuItem.Click += new System.EventHandler(this.OnLVDeleteMenu);
			// 
			// listView1
			// 
			this.listView1.AllowDrop = true;
			this.listView1.ContextMenu = this.listViewContextMenu;
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.LabelEdit = true;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(652, 360);
			this.listView1.TabIndex = 2;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.listView1.DoubleClick += new System.EventHandler(this.OnLVDoubleClick);
			this.listView1.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			this.listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
			this.listView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
			this.listView1.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_BeforeLabelEdit);
			// 
			// listViewContextMenu
			// 
			this.listViewContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.downloadMenuItem,
																								 this.menuItem1,
																								 this.deleteMenuItem,
																								 this.renameMenuItem});
			this.listViewContextMenu.Popup += new System.EventHandler(this.listViewContextMenu_Popup);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(121, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 360);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.listView1});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(124, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(652, 360);
			this.panel1.TabIndex = 2;
			// 
			// StorageAccessControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1,
																		  this.splitter1,
																		  this.treeView1});
			this.Name = "StorageAccessControl";
			this.Size = new System.Drawing.Size(776, 360);
			this.Load += new System.EventHandler(this.StorageAccessControl_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public LansaraLogin LansaraLogin
		{
			get
			{ 
				return login; 
			} 
			set 
			{ 
				// Detach from the old login first, so its events no longer reach this control once
				// it is replaced.
				if (login != null)
					RemoveEventHandlers();
				login = value; 
				// With no login to follow, the control stays usable; with one, it waits for that
				// login's events.
				if (login == null)
					Enabled = true;
				else
					AddEventHandlers();
			}
		}

		public System.Windows.Forms.StatusBar StatusBar
		{
			get
			{ 
				return statusBar; 
			} 
			set 
			{ 
				statusBar = value; 
			}
		}

		/// <summary>
		/// Silently does nothing when no status bar has been assigned.
		/// </summary>
		private void UpdateStatusBar(string message)
		{
			if (statusBar != null)
				statusBar.Text = message;
		}

		/// <summary>
		/// Lets PopulateStorage be passed to Invoke so it runs on the control's UI thread.
		/// </summary>
		private delegate void PopulateStorageDelegate(LoginEventArgs e);

		private void RemoveEventHandlers()
		{
			login.LoginComplete -= new LoginEventHandler(OnLoginComplete);
			login.LogoutComplete -= new EventHandler(OnLogoutComplete);
		}

		private void AddEventHandlers()
		{
			login.LoginComplete += new LoginEventHandler(OnLoginComplete);
			login.LogoutComplete += new EventHandler(OnLogoutComplete);
		}

		private void PopulateStorage(LoginEventArgs e)
		{
			// Enabled follows the login result, and any listing from an earlier session is cleared
			// before the client is created.
			Enabled = e.Successful;
			listView1.Clear();
			
			if (e.Successful)
			{
				// The service URL comes from the application settings under this key; a missing
				// key gives null, which is passed to the client as is.
				string coldStorageServiceUrl = 
					ConfigurationSettings.AppSettings
					["Lansara.Windows.Forms.ColdStorage.Services.ColdStorageWebService"];
				
				// The client is given this control and the container; OnLogoutComplete later finds
				// it in the container under the name "LansaraStorageClient".
				LansaraStorageClient coldStorageService = null;
				try 
				{
					coldStorageService = 
						new LansaraStorageClient(this, components, coldStorageServiceUrl);
				}
				catch (Exception ex)
				{
					Debug.Write(ex);
					// A failure to build the client is reported to the user rather than thrown,
					// and the status bar is cleared.
					MessageBox.Show
						("Storage service was not found. Please try again later.", 
						"ColdStorage");
					UpdateStatusBar("");
				}
			}
		}

		private void OnLoginComplete(object sender, LoginEventArgs e)
		{
		    // We have to call this invoke because the login is happening on a differen thread
			//  but we need to update visual elements
			if (e.Successful)
			{
				PopulateStorageDelegate psd = 
					new PopulateStorageDelegate(PopulateStorage);
				// Invoke blocks this thread until PopulateStorage has finished on the UI thread.
				Invoke(psd, new object[] {e});
			}
			else
				UpdateStatusBar("");
		}

		private void OnLogoutComplete(object sender, EventArgs e)
		{
			// Looks up the client by the name "LansaraStorageClient" in the container and drops it
			// from components.
			components.Remove(components.Components["LansaraStorageClient"]);
			// After dropping the client, both views are emptied and the control is disabled until
			// the next successful login.
			treeView1.Nodes.Clear();
			listView1.Clear();
			listView1.Items.Add
				(new ListViewItem
				("You must be logged in to see the contents of your storage"));
			Enabled = false;
		}

		// Event Handlers
		private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// Clearing here means the list is empty before AfterSelect asks the newly chosen
			// element to select itself.
			listView1.Clear();
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			IStorageElement item = null;
			if (e.Node != null && e.Node.Tag != null)
			{
				// Nodes without a Tag are skipped; for the rest, the element's Select does the
				// work of the selection.
				item = (IStorageElement)e.Node.Tag;
				item.Select();
			}
		}

		private void treeViewContextMenu_Popup(object sender, EventArgs e)
		{
			// Tree commands are enabled only while the tree holds any node, because with no nodes
			// there is nothing to act on.
			bool nodesExist = (treeView1.Nodes.Count > 0);
			newFolderTVMenuItem.Enabled = nodesExist;
			uploadFileTVMenuItem.Enabled = nodesExist;
			deleteTVMenuItem.Enabled = nodesExist;
			renameTVMenuItem.Enabled = nodesExist;
		}

		private void listViewContextMenu_Popup(object sender, EventArgs e)
		{
			// Download, Delete and Rename all act on the selected list items, so they are enabled
			// only when at least one is selected.
			bool selectedItems = listView1.SelectedItems.Count > 0;
			deleteMenuItem.Enabled = selectedItems;
			renameMenuItem.Enabled = selectedItems;
			downloadMenuItem.Enabled = selectedItems;
		}

		private void treeView1_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// A null Label means the user cancelled the edit, so nothing is renamed.
			if (e.Node == null || e.Node.Tag == null || e.Label == null)
				return;
			
			IStorageElement item = null;
			item = (IStorageElement)e.Node.Tag;
			if(!item.Rename(e.Label))
			{
				// Cancelling the edit puts the old label back, since the storage element was not
				// renamed.
				e.CancelEdit = true;
				item.ShowErrorDialog();
			}
		}

		private void treeview1_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			IStorageElement item = null;
			if (e.Node != null && e.Node.Tag != null)
			{
				item = (IStorageElement)e.Node.Tag;
				// Stops the edit box from opening for elements that cannot be renamed.
				if (!item.Supports(ElementMethods.Rename))
					e.CancelEdit = true;
			}
		}

		private void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// As in the tree, a null Label is a cancelled edit and items without a Tag are
			// ignored.
			if (listView1.Items[e.Item] == null 
				|| listView1.Items[e.Item].Tag == null 
				|| e.Label == null)
				return;
			
			IStorageElement item = 
				(IStorageElement)listView1.Items[e.Item].Tag;
			if(!item.Rename(e.Label))
			{
				e.CancelEdit = true;
				item.ShowErrorDialog();
			}
		}

		/// <summary>
		/// Finds the element under the mouse that may accept a drop, or null when no acceptable
		/// target exists.
		/// </summary>
		private IStorageElement GetDropTarget(object sender, Point p)
		{
			Control c = (Control)sender;
			// Drag event coordinates are screen coordinates; they must be made client-relative
			// before hit-testing.
			p = c.PointToClient(p);
			IStorageElement dropTarget = null;
			
			if (sender is TreeView)
			{
				// We are dragging over the TreeView
				TreeNode node;
				node = treeView1.GetNodeAt(p);
				
				if (node != null)
					dropTarget = (IStorageElement)node.Tag;
			}
			else if (sender is ListView)
			{
				// We are dragging over the ListView
				ListViewItem item;
				item = listView1.GetItemAt(p.X, p.Y);
				
				if (item != null)
					dropTarget = (IStorageElement)item.Tag;
			}
			
			// Empty space falls back to the tree's selected node, so dropping onto blank list area
			// targets the folder whose contents are shown.
			if (dropTarget == null)
			{
				if (treeView1.SelectedNode == null)
					return null;
				
				// If you aren't under a filesystem object, assume we are on the 
				// selected parent folder (root or folder branch)
				dropTarget = (IStorageElement)treeView1.SelectedNode.Tag;
			}
			
			// Only elements that report drop support are returned, so drops onto other elements
			// show and do nothing.
			if (dropTarget.Supports(ElementMethods.Drops))
				return dropTarget;
			else
				return null;
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			Point p = new Point(e.X, e.Y);
			IStorageElement dropTarget = GetDropTarget(sender, p);
			
			if (dropTarget == null)
				e.Effect = DragDropEffects.None;
			else
			{
				// An IStorageElement payload comes from OnItemDrag inside this control; a FileDrop
				// payload comes from outside.
				if (e.Data.GetDataPresent("IStorageElement"))
				{
					// Internal filesystem drag/drop support
					switch (e.KeyState)
					{
						case 9: // CTRL + mouse button
							e.Effect = DragDropEffects.Copy;
							break;
						case 1: // just the mouse button
							e.Effect = DragDropEffects.Move;
							break;
						default:
							e.Effect = DragDropEffects.None;
							break;
					}
				}
				else if (e.Data.GetDataPresent("FileDrop")
					&& (e.AllowedEffect & DragDropEffects.Copy) > 0)
				{
					e.Effect = DragDropEffects.Copy;
				}
			}
		}

		/// <summary>
		/// Uploads a local file or folder into parentElement, recursing through folders, and
		/// returns false at the first failure. Example: a folder A holding b.txt creates folder A
		/// under the parent, then adds b.txt to that new folder. Entries handled before a failure
		/// stay in storage.
		/// </summary>
		private bool FileSystemDrop(FileSystemInfo info, IStorageElement parentElement)
		{
			bool result = true;
			if ((info.Attributes & FileAttributes.Directory) > 0)
			{
				IStorageElement folder = parentElement.CreateFolder(info.Name);
				if (folder == null)
				{
					// The error dialog is shown by the element whose call failed, before the
					// failure is passed up.
					parentElement.ShowErrorDialog();
					return false;
				}
				DirectoryInfo newDir = new DirectoryInfo(info.FullName);
				
				foreach (FileSystemInfo newInfo in newDir.GetFileSystemInfos())
				{
					result = FileSystemDrop(newInfo, folder);					
					if (!result) return false;
				}
			}
			else
				if (!parentElement.AddFile(info.FullName))
			{
				parentElement.ShowErrorDialog();
				return false;
			}
			return true;
		}
		
		private void OnDragDrop(object sender, DragEventArgs e)
		{
			bool refresh = false;
			
			Point p = new Point(e.X, e.Y);
			IStorageElement dropTarget = GetDropTarget(sender, p);
			if (dropTarget == null)
				return;
			
			if (e.Data.GetDataPresent("IStorageElement"))
			{
				// Internal filesystem drag/drop support
				IStorageElement item = 
					(IStorageElement)e.Data.GetData("IStorageElement");
				
				// Dropping an element onto itself does nothing.
				if (dropTarget != item)
				{
					bool result = false;
					// Copy is tested before Move, matching the effect OnDragOver chose from the
					// keys held.
					if ((e.Effect & DragDropEffects.Copy) != 0)
					{
						result = item.Copy(dropTarget);
						
						if (!result)
							item.ShowErrorDialog();
					}
					else if ((e.Effect & DragDropEffects.Move) != 0)
					{
						result = item.Move(dropTarget);
						
						if (!result)
							item.ShowErrorDialog();
					}
					
					if (result)
					{
						// always refresh the filesystem root...
						IStorageElement root = 
							(IStorageElement)treeView1.Nodes[0].Tag;
						root.Refresh();
					}
				}
				else
					return;
			} // end if data format is IStorageElement
			else
				if (e.Data.GetDataPresent("FileDrop"))
			{
				// The view is refreshed when any dropped entry was uploaded.
				string[] files = (string[])e.Data.GetData("FileDrop");
				FileInfo file;
				// refresh becomes true when any top-level entry is uploaded, even if a later one
				// fails.
				foreach (string fileName in files)
				{
					try
					{
						file = new FileInfo(fileName);
						refresh |= FileSystemDrop(file, dropTarget);							
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
			} // end if data format is FileDrop
			
			if (refresh)
			{
				// The drop target is refreshed first, then reselecting the tree node rebuilds the
				// list.
				dropTarget.Refresh();
				RefreshListView();
			}
		}

		private void deleteTVMenuItem_Click(object sender, EventArgs e)
		{
			if (highlightedNode != null)
			{
				IStorageElement item = (IStorageElement)highlightedNode.Tag;
				DeleteItem(item);
			}
		}

		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (sender is TreeView)
			{
				// Any mouse button in the tree sets the node that later menu and key commands act
				// on.
				highlightedNode = treeView1.GetNodeAt(e.X, e.Y);
				
				// If right click was not made over a node then back out to 
				// loked selected node or root
				if (highlightedNode == null)
					if (treeView1.SelectedNode != null)
						highlightedNode = treeView1.SelectedNode;
				else
					if (treeView1.Nodes.Count > 0)
					highlightedNode = treeView1.Nodes[0];
				
				// On a right-click, the tree menu is shaped for the highlighted node before it
				// opens; with no node, every entry is hidden.
				if (e.Button == MouseButtons.Right)
				{
					// Continue already made right click
					if (highlightedNode == null)
					{
						deleteTVMenuItem.Visible = false;
						renameTVMenuItem.Visible = false;
						uploadFileTVMenuItem.Visible = false;
						menuItemSeperatorTV1.Visible = false;
						menuItemSeperatorTV2.Visible = false;
						newTVMenuItem.Visible = false;
					}
					else
					{
						IStorageElement item = 
							(IStorageElement)highlightedNode.Tag;
						newTVMenuItem.Visible = true;
						deleteTVMenuItem.Visible = true;
						renameTVMenuItem.Visible = 
							renameTVMenuItem.Enabled = 
							item.Supports(ElementMethods.Rename);
						
						uploadFileTVMenuItem.Visible = true;
						menuItemSeperatorTV1.Visible = true;
						menuItemSeperatorTV2.Visible = true;
						deleteTVMenuItem.Enabled = item.Supports(ElementMethods.Delete);
						renameTVMenuItem.Enabled = item.Supports(ElementMethods.Rename);
					}
				}
			}
		}

		private void OnItemDrag(object sender, ItemDragEventArgs e)
		{
			IStorageElement item = null;
			
			if (sender is TreeView)
			{
				TreeNode node = (TreeNode)e.Item;
				item = (IStorageElement)node.Tag;
			}
			else if (sender is ListView)
			{
				ListViewItem lvItem = (ListViewItem)e.Item;
				item = (IStorageElement)lvItem.Tag;
			}
			
			// Elements that do not support dragging never start a drag.
			if (!item.Supports(ElementMethods.Drag))
				return;
			
			if (e.Button == MouseButtons.Right)
				return;
			
			// The payload is stored under the "IStorageElement" format, which OnDragOver and
			// OnDragDrop look for; DoDragDrop blocks until the drop ends.
			DataObject data = new DataObject("IStorageElement", item);
			DoDragDrop(data, DragDropEffects.Move | DragDropEffects.Copy);
		}

		private void newFolderTVMenuItem_Click(object sender, EventArgs e)
		{
			if (highlightedNode != null)
			{
				IStorageElement item = (IStorageElement)highlightedNode.Tag;
				// Picks the first free name by checking the node's children. Example: with "New
				// Folder" and "New Folder 1" present, pass one changes the name to "New Folder 1",
				// pass two to "New Folder 2", and pass three finds it free.
				int folderNumber = 1;
				string folderName = "New Folder";
				bool keepChecking = true;
				while (keepChecking)
				{
					// Add "New Folder" if not already present
					bool alreadyPresent = false;
					foreach (TreeNode node in highlightedNode.Nodes)
					{
						if (node.Text == folderName)
						{
							alreadyPresent = true;
							break;
						}
					}
					if (alreadyPresent)
					{
						folderName = "New Folder " + folderNumber;
						folderNumber++;
					}
					else
						keepChecking = false;
				}
				// The element is refreshed even when creation failed and an error was shown.
				if (item.CreateFolder(folderName) == null)
					item.ShowErrorDialog();
				item.Refresh();
			}
		}

		private void OnDownload(object sender, EventArgs e)
		{
			IStorageElement storageElement = null;
			
			//Create a browse info structure
			Shell32.BROWSEINFO bi = new Shell32.BROWSEINFO();
			
			//Allocate memory for the return value
			IntPtr pszBuffer = Marshal.AllocHGlobal(256);
			
			//Set up the structure members
			bi.lpszTitle = "Choose Destination directory";
			bi.ulFlags = 81;
			bi.pszDisplayName = pszBuffer;
			
			//Show the browse for folder dialog
			IntPtr pidl = Shell32.SHBrowseForFolder(ref bi);
			if (pidl == IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pszBuffer);
				return;
			}
			
			//Allocate memory for the return value
			IntPtr pszPath = Marshal.AllocHGlobal(256);
			//Retrieve the path from the item id list
			Shell32.SHGetPathFromIDList(pidl, pszPath);
			//Convert the path to a string
			string dir = Marshal.PtrToStringAnsi(pszPath);
			Marshal.FreeHGlobal(pszPath);
			Marshal.FreeHGlobal(pszBuffer);
			// The item ID list is allocated by the shell with the COM task allocator, so it is
			// freed with FreeCoTaskMem.
			Marshal.FreeCoTaskMem(pidl);

			// Get the element
			foreach (ListViewItem lvItem in listView1.SelectedItems)
			{
				storageElement = (IStorageElement)lvItem.Tag;
				storageElement.Download(dir);
			}
		}

		private void OnLVDeleteMenu(object sender, EventArgs e)
		{
			DeleteSelectedItemsFromListView();
		}

		private void OnLVDoubleClick(object sender, EventArgs e)
		{
			IStorageElement item;
			foreach (ListViewItem lvItem in listView1.SelectedItems)
			{
				item = (IStorageElement)lvItem.Tag;
				// Stops at the first element whose Select reports success.
				if (item.Select())
				{
					break; // only select the first one
				}
			}
		}

		private void OnRenameMenuItem(object sender, EventArgs e)
		{
			// One handler serves both menus; the sender decides whether the tree's highlighted
			// node or the first selected list item is edited.
			if (sender == renameTVMenuItem)
			{
				if (highlightedNode != null)
				{
					// only tree view allows this
					treeView1.SelectedNode = highlightedNode;
					// The node is selected first so the edit box opens on the node the menu was
					// shown for.
					highlightedNode.BeginEdit();
				}
			}
			else
				if (sender == renameMenuItem)
				// only list view allows this
				listView1.SelectedItems[0].BeginEdit();
		}

		private void RefreshListView()
		{
			listView1.Clear();
			
			// If the old looks the same as the new refresh will not work
			highlightedNode = treeView1.SelectedNode;
			// Setting the selection to null and back makes BeforeSelect and AfterSelect run again,
			// which clears the list and reselects the element even when the node is unchanged.
			treeView1.SelectedNode = null;  
			treeView1.SelectedNode = highlightedNode;  
		}

		protected void OnKeyDown(object sender, KeyEventArgs e)
		{
			IStorageElement item = null;
			
			// If TreeView has focus then do this
			if (treeView1.Focused) 
			{
				if (highlightedNode != null)
				{
					switch (e.KeyCode)
					{
						// F5 always refreshes the element behind the first tree node, whichever
						// view has focus.
						case Keys.F5: // Refresh
							if (treeView1.Nodes.Count > 0)
							{
								item = (IStorageElement)treeView1.Nodes[0].Tag;
								item.Refresh();
							}
							break;
						case Keys.F2: // Rename
							treeView1.SelectedNode = highlightedNode;
							highlightedNode.BeginEdit();
							break;
						case Keys.Delete: // Delete Folder
							item = (IStorageElement)highlightedNode.Tag;
							DeleteItem(item);
							break;
					}
				}
			}
				// Else if the ListView has focus then do this
			else if (listView1.Focused) 
			{
				switch (e.KeyCode)
				{
					case Keys.F5: // Refresh
						if (treeView1.Nodes.Count > 0)
						{
							item = (IStorageElement)treeView1.Nodes[0].Tag;
							item.Refresh();
						}
						break;
					case Keys.F2: // Rename
						if (listView1.SelectedItems.Count > 0)
							listView1.SelectedItems[0].BeginEdit();
						break;
					case Keys.Delete: // Delete File/Folder
						DeleteSelectedItemsFromListView();
						break;
				}
			}
			else // Else Stuff that broadly works in all conditions
			{
				switch (e.KeyCode)
				{
					case Keys.F5: // Refresh
						if (treeView1.Nodes.Count > 0)
						{
							item = (IStorageElement)treeView1.Nodes[0].Tag;
							item.Refresh();
						}
						break;
				}
			}
		}

		private void StorageAccessControl_Load(object sender, EventArgs e)
		{
			// Shows the sign-in message when a login is attached but not yet authorized.
			if (login != null && !login.Authorized)
				listView1.Items.Add
					(new ListViewItem
					("You must be logged in to see the contents of your storage"));
		}

		private void uploadFileMenuItem_Click(object sender, EventArgs e)
		{
			if (highlightedNode == null)
				return;
			// Files are uploaded into the highlighted node's element through the same
			// FileSystemDrop path used for external drops.
			IStorageElement destinationStorageElement = 
				(IStorageElement)highlightedNode.Tag;
			
			if (SelectFilesDialog.ShowDialog() == DialogResult.OK)
			{
				bool refresh = false;
				FileInfo file;
				foreach (string fileName in SelectFilesDialog.FileNames)
				{
					try
					{
						file = new FileInfo(fileName);
						refresh |= FileSystemDrop(file, destinationStorageElement);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
				
				if (refresh)
				{
					destinationStorageElement.Refresh();
					RefreshListView();
				}
			}
		}

		private void listView1_BeforeLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Cancels the in-place edit for elements that do not support renaming.
			IStorageElement item = (IStorageElement)listView1.Items[e.Item].Tag;
			if (!item.Supports(ElementMethods.Rename))
				e.CancelEdit = true;
		}

		private void DeleteItem(IStorageElement item)
		{
			// After a successful delete the highlighted node is cleared, because its node may no
			// longer exist, and the views are refreshed.
			if (item.Delete())
			{
				highlightedNode = null;
				RefreshListView();
			}
			else
				item.ShowErrorDialog();
		}

		private void DeleteSelectedItemsFromListView()
		{
			// A single item is deleted without asking; for several items the user must confirm,
			// then each one is deleted and refreshed in turn.
			if (listView1.SelectedItems.Count == 1)
				DeleteItem((IStorageElement)listView1.SelectedItems[0].Tag);
			else
			{
				DialogResult dr = MessageBox.Show
					(string.Format("Are you sure you want to delete these {0} items?",
					listView1.SelectedItems.Count), "Confirm Multiple File Delete",
					MessageBoxButtons.YesNo);
				if (dr == DialogResult.Yes)
				{
					IStorageElement item;
					foreach (ListViewItem lvItem in listView1.SelectedItems)
					{
						item = (IStorageElement)lvItem.Tag;
						item.Delete();
						item.Refresh();
					}
				}
			}
		}
	}
}
