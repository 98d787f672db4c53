/*
 * Declares shell32.dll entry points with ANSI marshalling, along with the flag constants and
 * struct layouts their calls need. SHGetFileInfo fills a SHFILEINFO with an icon handle and names.
 * SHBrowseForFolder takes a BROWSEINFO and returns an item id list, which SHGetPathFromIDList
 * turns into a path.
 */
using System;
using System.Runtime.InteropServices;

namespace Lansara.Windows.Forms.ColdStorage
{
	/// <summary>
	/// The Windows shell functions that the storage control uses for icons and folder choice.
	/// </summary>
	public class Shell32
	{
		public const uint SHGFI_ICON = 0x100;
		/// <summary>
		/// Zero, so SHGFI_ICON gives a large icon unless SHGFI_SMALLICON is also set.
		/// </summary>
		public const uint SHGFI_LARGEICON = 0x0;
		public const uint SHGFI_SMALLICON = 0x1;
		public const uint SHGFI_OPENICON = 0x2;
		public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
		public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
		public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string szTypeName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct BROWSEINFO
		{
			public IntPtr hwndOwner;
			public IntPtr pidlRoot;
			public IntPtr pszDisplayName;
			public string lpszTitle;
			public uint ulFlags;
			public IntPtr lpfn;
			public IntPtr lParam;
			public int iImage;
		}

		[DllImport("shell32.dll", CharSet=CharSet.Ansi)]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		[DllImport("shell32.dll", CharSet=CharSet.Ansi)]
		public static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

		/// <summary>
		/// The path is written into unmanaged memory that the caller allocates and frees, so that
		/// buffer has to hold a full path.
		/// </summary>
		[DllImport("shell32.dll", CharSet=CharSet.Ansi)]
		public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);
	}
}
