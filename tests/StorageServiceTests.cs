/*
 * Tests the storage web service directly through AuthenticatedService, each test on a new account
 * whose storage is created first. Faults arrive as SoapException and are wrapped in
 * StorageServiceError to read their numeric codes. Files move in chunks numbered from 1. AddFile
 * or DownloadFile returns the chunk count and an id, and the Upload or Download calls that follow
 * use that id.
 */
using System;
using System.IO;
using System.Web.Services.Protocols;
using Lansara.Windows.Forms.ColdStorage;
using Lansara.Windows.Forms.ServiceProxy.ColdStorage;
using Xunit;

namespace Lansara.Tests
{
	public class StorageServiceTests
	{
		static AuthenticatedService NewStorage()
		{
			AuthenticatedService storage = new AuthenticatedService(Services.SignedIn(Services.NewAccount()));
			storage.CreateStorage();
			return storage;
		}

		static StorageServiceError Fault(Action call)
		{
			return new StorageServiceError(Assert.Throws<SoapException>(call));
		}

		static string Hierarchy(AuthenticatedService storage)
		{
			// Folders sorted by Id print as Name(ParentId), followed by their files in brackets
			// and separated by spaces. The root has an empty name and parent, so an empty storage
			// reads "()" and a root holding c.txt reads "()[c.txt]".
			ColdStorageDataSet data = new ColdStorageDataSet();
			data.ReadXml(new StringReader(storage.GetStorageHierarchy()));
			string names = "";
			foreach (ColdStorageDataSet.FolderRow folder in data.Folder.Select("", "Id"))
			{
				names += folder.Name + "(" + folder["ParentId"] + ")";
				foreach (ColdStorageDataSet.FileRow file in folder.GetFileRowsByFolder_File())
					names += "[" + file.Name + "]";
				names += " ";
			}
			return names.Trim();
		}

		static void Upload(AuthenticatedService storage, string folder, string name, byte[] data)
		{
			int chunkSize, id;
			int count = storage.AddFile(folder, name, data.Length, out chunkSize, out id);
			for (int chunk = 1; chunk <= count; chunk++)
			{
				// Every part is chunkSize bytes except the last, which takes the remainder. If
				// chunkSize were 65536, 100000 bytes would go as 65536 and then 34464. Math.Max
				// keeps the length from going negative.
				byte[] part = new byte[Math.Max(0, Math.Min(chunkSize, data.Length - (chunk - 1) * chunkSize))];
				Array.Copy(data, (chunk - 1) * chunkSize, part, 0, part.Length);
				// Upload returns how many chunks are still expected, so the count must reach 0 on
				// the last one.
				Assert.Equal(count - chunk, storage.Upload(id, chunk, part.Length, part));
			}
		}

		static byte[] DownloadAll(AuthenticatedService storage, string path)
		{
			MemoryStream data = new MemoryStream();
			int id, size;
			int count = storage.DownloadFile(path, out id);
			for (int chunk = 1; chunk <= count; chunk++)
			{
				byte[] part = storage.Download(id, chunk, out size);
				// Only the first size bytes of each returned buffer are written to the stream.
				data.Write(part, 0, size);
			}
			return data.ToArray();
		}

		[Fact]
		public void StorageIsCreatedOnceAndDeleted()
		{
			AuthenticatedService storage = NewStorage();

			Assert.Equal("LANSARA ColdStorage Service", storage.GetServiceName());
			Assert.Equal("()", Hierarchy(storage));
			// Creating the storage a second time faults, and so does reading it after deletion;
			// the codes are only compared here.
			Assert.Equal(2, Fault(storage.CreateStorage).ErrorCode);
			storage.DeleteStorage();
			Assert.Equal(1, Fault(() => storage.GetStorageHierarchy()).ErrorCode);
		}

		[Fact]
		public void FoldersAreCreatedRenamedCopiedMovedAndDeleted()
		{
			AuthenticatedService storage = NewStorage();
			storage.CreateFolder(@"\", "A");
			// Both "" and a backslash refer to the root here.
			storage.CreateFolder("", "B");
			storage.CreateFolder(@"\A", "Sub");
			Assert.Equal(5, Fault(() => storage.CreateFolder(@"\", "A")).ErrorCode);

			storage.RenameFolder(@"\B", "C");
			storage.CopyFolder(@"\A", @"\C");
			storage.MoveFolder(@"\C", @"\A\Sub");
			// Trace: after B becomes C, A is copied into C and C is moved into A\Sub. The folders
			// are then root, A, A\Sub, A\Sub\C, A\Sub\C\A and A\Sub\C\A\Sub. Moving A into its own
			// subfolder faults. Deleting \A\Sub\C\A leaves four folders, and deleting \A leaves
			// only the root.
			Assert.Equal(9200, Fault(() => storage.MoveFolder(@"\A", @"\A\Sub")).ErrorCode);
			storage.DeleteFolder(@"\A\Sub\C\A");

			string hierarchy = Hierarchy(storage);
			Assert.Equal(4, hierarchy.Split(' ').Length);
			Assert.Contains("C(", hierarchy);
			Assert.DoesNotContain("B(", hierarchy);
			storage.DeleteFolder(@"\A");
			Assert.Equal(1, Hierarchy(storage).Split(' ').Length);
		}

		[Fact]
		public void FilesUploadInChunksAndDownloadByteForByte()
		{
			AuthenticatedService storage = NewStorage();
			byte[] data = new byte[100000];
			new Random(1).NextBytes(data);
			byte[] whole = new byte[65536];
			new Random(2).NextBytes(whole);

			Upload(storage, @"\", "data.bin", data);
			Upload(storage, "", "whole.bin", whole);

			Assert.Equal(data, DownloadAll(storage, @"\data.bin"));
			Assert.Equal(whole, DownloadAll(storage, "whole.bin"));
			// A 4,000,000-byte file is refused somewhere in the upload with a fault.
			Assert.Equal(6, Fault(() => Upload(storage, "", "huge.bin", new byte[4000000])).ErrorCode);
		}

		[Fact]
		public void FilesAreRenamedCopiedMovedAndDeleted()
		{
			AuthenticatedService storage = NewStorage();
			storage.CreateFolder("", "Docs");
			Upload(storage, "", "a.txt", new byte[] { 1, 2, 3 });

			// Trace: a.txt becomes b.txt. It is copied to \Docs\c.txt and again into \Docs as
			// b.txt, then c.txt moves to the root and \b.txt is deleted. That leaves c.txt in the
			// root and b.txt in Docs.
			storage.RenameFile(@"\a.txt", "b.txt");
			storage.CopyFile(@"\b.txt", @"\Docs\c.txt");
			storage.CopyFileToFolder(@"\b.txt", @"\Docs");
			storage.MoveFile(@"\Docs\c.txt", @"\");
			storage.DeleteFile(@"\b.txt");
			Assert.Equal(4, Fault(() => storage.DeleteFile(@"\b.txt")).ErrorCode);
			int id;
			Assert.Equal(4, Fault(() => storage.DownloadFile(@"\b.txt", out id)).ErrorCode);

			Assert.Equal(new byte[] { 1, 2, 3 }, DownloadAll(storage, @"\Docs\b.txt"));
			string hierarchy = Hierarchy(storage);
			Assert.StartsWith("()[c.txt] Docs(", hierarchy);
			Assert.EndsWith(")[b.txt]", hierarchy);
		}

		[Theory]
		[InlineData(@"a\b", 9110)]
		[InlineData("a*b", 9120)]
		[InlineData(" ", 9180)]
		[InlineData("x", 9160)]
		public void BadNamesComeBackAsFaultsWithTheirError(string name, int code)
		{
			AuthenticatedService storage = NewStorage();
			// The "x" case is replaced here with a name of 256 x characters.
			if (name == "x")
				name = new string('x', 256);

			StorageServiceError error = Fault(() => storage.CreateFolder(@"\", name));

			Assert.Equal(code, error.ErrorCode);
			// Each bad name is expected to fault with ErrorType 1 and a non-empty description.
			Assert.Equal(1, error.ErrorType);
			Assert.NotEmpty(error.Description);
		}
	}
}
