/*
 * Declares the shell32 and user32 calls Utility.GetDefaultIcon uses to get a file's small shell
 * icon and then free its handle.
 */
using System;
using System.Runtime.InteropServices;

namespace AspDotNetProjectFtp
{
	public struct SHFILEINFO 
	{
		public IntPtr hIcon;
		public IntPtr iIcon;
		public uint dwAttributes;
		/// <summary>
		/// The fixed 260- and 80-character inline buffers match the native layout, so
		/// Marshal.SizeOf gives the size SHGetFileInfo expects.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public string szTypeName;
	};

	// Win32 constants and structs.
	internal class Win32 
	{
		public const uint SHGFI_ICON  = 0x000000100;     // get icon

		public const uint SHGFI_SMALLICON = 0x000000001; // get small icon
		/// <summary>
		/// Zero, so the large icon is what you get when SHGFI_SMALLICON is not ORed in.
		/// </summary>
		public const uint SHGFI_LARGEICON = 0x000000000; // get large icon
    
		[DllImport("shell32.dll")]
		public static extern IntPtr SHGetFileInfo(
			string pszPath						, 
			uint dwFileAttributes				, 
			ref SHFILEINFO psfi					, 
			uint cbSizeFileInfo					, 
			uint uFlags); 

		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);
	}
}
