/*
 * Drives the storage control through the IStorageElement objects kept in the Tag of its tree nodes
 * and list items. xUnit makes a new instance per test, so the constructor and Dispose give each
 * test its own form, control, newly logged-in account and temporary folder. The storage tests find
 * elements by their text through Root, Child and Listed. StorageDialogTests checks the
 * service-address and rename dialogs on their own.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Lansara.Security;
using Lansara.Windows.Forms.ColdStorage;
using Xunit;

namespace Lansara.Tests
{
	/// <summary>
	/// The storage control after login, driven through the element classes in its tree and list.
	/// </summary>
	public class StorageControlTests : IDisposable
	{
		Form form = new Form();
		LansaraLogin login = new LansaraLogin(new Container());
		StorageAccessControl control = new StorageAccessControl();
		TreeView tree;
		ListView list;
		string local = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public StorageControlTests()
		{
			control.LansaraLogin = login;
			control.StatusBar = new StatusBar();
			form.Controls.Add(control);
			form.Show();
			// The tree is a direct child of the control. The list is taken as the first child of a
			// panel.
			foreach (Control child in control.Controls)
				if (child is TreeView)
					tree = (TreeView)child;
				else if (child is Panel)
					list = (ListView)child.Controls[0];
			Directory.CreateDirectory(local);
			// The login comes last, after the control is shown and linked to the login object. The
			// tests then observe the state the login left behind.
			Assert.True(Services.Login(login, Services.NewAccount(), "secret").Successful);
		}

		public void Dispose()
		{
			form.Close();
			// The recursive delete removes the uploaded sources and the downloaded copies
			// together.
			Directory.Delete(local, true);
		}

		IStorageElement Root
		{
			// The first tree node is the storage root; the element object sits in its Tag.
			get { return (IStorageElement)tree.Nodes[0].Tag; }
		}

		/// <summary>
		/// Only the root's direct subnodes are searched, by exact text; null means no match.
		/// </summary>
		IStorageElement Child(string name)
		{
			foreach (TreeNode node in tree.Nodes[0].Nodes)
				if (node.Text == name)
					return (IStorageElement)node.Tag;
			return null;
		}

		IStorageElement Listed(string name)
		{
			foreach (ListViewItem item in list.Items)
				if (item.Text == name)
					return (IStorageElement)item.Tag;
			return null;
		}

		string Upload(IStorageElement folder, string name, int size)
		{
			string path = Path.Combine(local, name);
			byte[] data = new byte[size];
			// Seeding Random with the size makes the content repeatable, so 150000 always yields
			// the same bytes.
			new Random(size).NextBytes(data);
			File.WriteAllBytes(path, data);
			// AddFile must succeed. Selecting the folder afterwards puts its files into the list,
			// where Listed looks them up.
			Assert.True(folder.AddFile(path));
			folder.Select();
			return path;
		}

		[Fact]
		public void AfterLoginTheTreeShowsTheStorageAndLogoutEmptiesIt()
		{
			Assert.Equal("LANSARA ColdStorage Service", tree.Nodes[0].Text);
			Assert.Same(tree.Nodes[0], tree.SelectedNode);
			Assert.True(control.Enabled);

			login.LogoutUser();

			Assert.Equal(0, tree.Nodes.Count);
			Assert.False(control.Enabled);
		}

		[Fact]
		public void NewFolderThenUploadAndDownloadByteForByte()
		{
			Assert.NotNull(Root.CreateFolder("Docs"));
			IStorageElement docs = Child("Docs");
			string uploaded = Upload(docs, "report.bin", 150000);
			Assert.NotNull(Listed("report.bin"));

			list.Items[0].Selected = true;
			string target = Path.Combine(local, "down");
			Directory.CreateDirectory(target);
			// The variable names the folder the first list menu item downloads into, and the
			// assertion below reads the file from there. It is cleared right after the click so it
			// does not reach other tests.
			Environment.SetEnvironmentVariable("LANSARA_BROWSE_FOLDER", target);
			list.ContextMenu.MenuItems[0].PerformClick();
			Environment.SetEnvironmentVariable("LANSARA_BROWSE_FOLDER", null);

			Assert.Equal(File.ReadAllBytes(uploaded), File.ReadAllBytes(Path.Combine(target, "report.bin")));
			// The file is deleted on the service directly, behind the control. Download then
			// returns false and leaves a zero-byte file in the target folder.
			new Lansara.Windows.Forms.ServiceProxy.ColdStorage.AuthenticatedService(login).DeleteFile(@"\Docs\report.bin");
			Assert.False(Listed("report.bin").Download(target));
			Assert.Empty(File.ReadAllBytes(Path.Combine(target, "report.bin")));
		}

		[Fact]
		public void RenameCopyMoveAndDelete()
		{
			Root.CreateFolder("Docs");
			Root.CreateFolder("Other");
			Upload(Root, "a.txt", 10);

			Assert.True(Listed("a.txt").Rename("b.txt"));
			Assert.True(Child("Docs").Rename("Letters"));
			// The root is refreshed before b.txt is looked up again after the renames.
			Root.Refresh();
			Assert.NotNull(Listed("b.txt"));

			Assert.True(Listed("b.txt").Copy(Child("Letters")));
			Assert.True(Listed("b.txt").Move(Child("Other")));
			Assert.True(Child("Other").Copy(Child("Letters")));
			Root.Refresh();
			Assert.Null(Listed("b.txt"));
			// Copying Other into Letters makes it Letters' first subfolder; Node exposes the tree
			// node behind the element.
			Assert.Equal(new[] { "Other" }, new[] { ((StorageElementNode)Child("Letters")).Node.Nodes[0].Text });

			// The timer clicks Yes on the first modal dialog that has that button once Delete
			// shows one.
			Services.Answer("Yes");
			Assert.True(Child("Other").Delete());
			Assert.Null(Child("Other"));
			tree.ContextMenu.MenuItems[2].PerformClick();
		}
	}

	public class StorageDialogTests
	{
		[Fact]
		public void SelectStorageServiceAcceptsOnlyHttpAddresses()
		{
			SelectStorageServiceDlg dialog = new SelectStorageServiceDlg();
			MethodInfo clickOK = typeof(SelectStorageServiceDlg).GetMethod("OnClickOK", BindingFlags.Instance | BindingFlags.NonPublic);
			dialog.Show();

			// With an ftp address, OnClickOK leaves DialogResult at None after its message box is
			// answered with OK. The empty address gets the same answer, but its result is not
			// checked.
			dialog.StorageServiceUrl = "ftp://storage.example/";
			Services.Answer("OK");
			clickOK.Invoke(dialog, new object[] { null, EventArgs.Empty });
			Assert.Equal(DialogResult.None, dialog.DialogResult);
			dialog.StorageServiceUrl = "";
			Services.Answer("OK");
			clickOK.Invoke(dialog, new object[] { null, EventArgs.Empty });

			// An http address accepted through the AcceptButton closes the dialog with OK.
			dialog.StorageServiceUrl = Services.Storage;
			((Button)dialog.AcceptButton).PerformClick();
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
			dialog.Close();
		}

		[Fact]
		public void RenameDialogStartsWithTheNameAndGivesTheNewOne()
		{
			RenameDialog dialog = new RenameDialog();
			dialog.NewName = "old.txt";
			string shown = null;
			// ShowDialog blocks, so the timer is armed first. It reads the text box before
			// overwriting it, which shows that the dialog opened with the old name.
			Services.AnswerDialog("RenameDialog", delegate(Form form)
			{
				shown = ((TextBox)form.Controls.Find("newNameTextBox", false)[0]).Text;
				Services.SetMember(form, "newNameTextBox", "new.txt");
			}, "okayButton");

			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Equal("old.txt", shown);
			Assert.Equal("new.txt", dialog.NewName);
		}
	}
}
