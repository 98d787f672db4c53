/*
 * Builds paired 16x16 and 64x64 image lists of shell icons, fetched through SHGetFileInfo from
 * file attributes alone. The constructor fills indices 0 to 2 with the closed folder, open folder
 * and generic file icons. The indexer then adds each new extension's icon to both lists on first
 * lookup and caches its index. Both lists always grow together, so an index from the small list
 * also fits the large one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Lansara.Windows.Forms.ColdStorage
{
	internal class FileSystemImageList : Component
	{
		/// <summary>
		/// These fixed indices hold only because InitializeComponent adds the closed folder, open
		/// folder and generic file icons in that order.
		/// </summary>
		public const int FolderClosedIconIndex=0;
		public const int FolderOpenIconIndex=1;
		public const int FileGenericIconIndex=2;

		private Hashtable extensionIconIndex;
		private ImageList smallImageList;
		private ImageList largeImageList;
	
		public FileSystemImageList(IContainer container)
		{
			container.Add(this,"FileSystemImageList");
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			smallImageList = new ImageList();
			smallImageList.ColorDepth=ColorDepth.Depth8Bit;
			smallImageList.ImageSize=new Size(16,16);
			smallImageList.TransparentColor=Color.Transparent;
			largeImageList = new ImageList();
			largeImageList.ColorDepth=ColorDepth.Depth8Bit;
			largeImageList.ImageSize=new Size(64,64);
			largeImageList.TransparentColor=Color.Transparent;

			extensionIconIndex=new Hashtable();
			AddFolderIcon(0);
			AddFolderIcon(Shell32.SHGFI_OPENICON);
			AddFileIcon(null);
		}

		public ImageList SmallImageList
		{
	
			get{return smallImageList;}
		}

		public ImageList LargeImageList
		{
	
			get{return largeImageList;}
		}

		private void AddFolderIcon(uint flags)
		{
			flags|=Shell32.SHGFI_ICON|Shell32.SHGFI_USEFILEATTRIBUTES;//don't access the disk
			Shell32.SHFILEINFO fi = new Shell32.SHFILEINFO();
			Shell32.SHGetFileInfo(null,Shell32.FILE_ATTRIBUTE_DIRECTORY,
				ref fi,(uint)Marshal.SizeOf(fi),
				flags|Shell32.SHGFI_LARGEICON);
			Icon icon=Icon.FromHandle(fi.hIcon);
			largeImageList.Images.Add(icon);
			// The icon handle is destroyed only after the image list has taken the icon, and this
			// is done once per size.
			User32.DestroyIcon(fi.hIcon);
			Shell32.SHGetFileInfo(null,Shell32.FILE_ATTRIBUTE_DIRECTORY,
				ref fi,(uint)Marshal.SizeOf(fi),
				flags|Shell32.SHGFI_SMALLICON);
			icon=Icon.FromHandle(fi.hIcon);
			smallImageList.Images.Add(icon);
			User32.DestroyIcon(fi.hIcon);
		}

		private int AddFileIcon(string name)
		{
			Shell32.SHFILEINFO fi = new Shell32.SHFILEINFO();
			Shell32.SHGetFileInfo(name,Shell32.FILE_ATTRIBUTE_NORMAL,
				ref fi,(uint)Marshal.SizeOf(fi),
				Shell32.SHGFI_LARGEICON|Shell32.SHGFI_USEFILEATTRIBUTES|Shell32.SHGFI_ICON);
			
			Icon icon=Icon.FromHandle(fi.hIcon);
			largeImageList.Images.Add(icon);
			User32.DestroyIcon(fi.hIcon);
			fi=new Shell32.SHFILEINFO();
			Shell32.SHGetFileInfo(name,Shell32.FILE_ATTRIBUTE_NORMAL,
				ref fi,(uint)Marshal.SizeOf(fi),
				Shell32.SHGFI_SMALLICON|Shell32.SHGFI_USEFILEATTRIBUTES|Shell32.SHGFI_ICON);
			icon=Icon.FromHandle(fi.hIcon);
			smallImageList.Images.Add(icon);
			User32.DestroyIcon(fi.hIcon);

			// The generic icon, with a null name, is never cached and always stays at index 2.
			if(name!=null)
			{
				int i=smallImageList.Images.Count-1;
				extensionIconIndex.Add(name,i);
				return i;
			}
			else
				return FileGenericIconIndex;
		}

		[System.Runtime.CompilerServices.IndexerName("FileIconIndex")]
		public int this[string filename]
		{
			get
			{
				// The extension keeps its dot and its case, so "a.tar.GZ" gives ".GZ", which is
				// cached apart from ".gz". A name with no dot gets the generic icon.
				int i=filename.LastIndexOf('.');
				if(i>-1)
				{
					string extension=filename.Substring(i);
					if(!extensionIconIndex.ContainsKey(extension))
						return AddFileIcon(extension);
					else
						return (int)extensionIconIndex[extension];
				}
				else
					return FileGenericIconIndex;
			}
		}
	}
}
