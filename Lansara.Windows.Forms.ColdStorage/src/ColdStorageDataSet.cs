/*
 * Typed DataSet into which LansaraStorageClient reads the storage hierarchy XML. Both tables map
 * their columns to XML attributes. Each table creates its own row class, so its rows can be cast
 * to FolderRow or FileRow.
 */
using System;
using System.Data;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// Typed DataSet of the storage hierarchy that GetStorageHierarchy returns: Folder rows (the
	/// root without ParentId) and File rows, related by Folder_File.
	/// </summary>
	public class ColdStorageDataSet : DataSet
	{
		public ColdStorageDataSet()
		{
			DataSetName = "Storage";
			Tables.Add(new FolderDataTable());
			Tables.Add(new FileDataTable());
			// Adding the relation also makes Folder.Id unique and requires each non-null
			// File.FolderId to match a folder's Id.
			Relations.Add("Folder_File", Folder.Columns["Id"], File.Columns["FolderId"]);
		}

		public FolderDataTable Folder
		{
			get { return (FolderDataTable)Tables["Folder"]; }
		}

		public FileDataTable File
		{
			get { return (FileDataTable)Tables["File"]; }
		}

		private static void AddColumn(DataTable table, string name, Type type)
		{
			// Attribute mapping makes ReadXml and WriteXml use XML attributes, rather than child
			// elements, for these columns.
			table.Columns.Add(name, type).ColumnMapping = MappingType.Attribute;
		}

		public class FolderDataTable : DataTable
		{
			public FolderDataTable() : base("Folder")
			{
				AddColumn(this, "Id", typeof(int));
				AddColumn(this, "ParentId", typeof(int));
				AddColumn(this, "Name", typeof(string));
			}

			protected override Type GetRowType()
			{
				return typeof(FolderRow);
			}

			/// <summary>
			/// Together with GetRowType, makes every row of this table a FolderRow, which the casts
			/// in LansaraStorageClient rely on.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FolderRow(builder);
			}
		}

		public class FileDataTable : DataTable
		{
			public FileDataTable() : base("File")
			{
				AddColumn(this, "Id", typeof(int));
				AddColumn(this, "FolderId", typeof(int));
				AddColumn(this, "Name", typeof(string));
				AddColumn(this, "Size", typeof(long));
			}

			protected override Type GetRowType()
			{
				return typeof(FileRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FileRow(builder);
			}
		}

		public class FolderRow : DataRow
		{
			internal FolderRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string Name
			{
				// Throws InvalidCastException when the Name column holds DBNull.
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public FileRow[] GetFileRowsByFolder_File()
			{
				// The cast works because GetChildRows builds its array with the child table's row
				// type, which FileDataTable reports as FileRow.
				return (FileRow[])GetChildRows(Table.DataSet.Relations["Folder_File"]);
			}
		}

		public class FileRow : DataRow
		{
			internal FileRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}
		}
	}
}
