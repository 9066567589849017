using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AspDotNetProjectFtp
{
	/// <summary>
	/// Static class to provide some useful functions
	/// </summary>
	public class Utility
	{
		/// <summary>
		/// Extracts an icon from an executable, library or icon file
		/// </summary>
		[DllImport("shell32.dll", EntryPoint="ExtractIcon")]
		public static extern int  ExtractIconA (int  hInst, string lpszExeFileName, int  nIconIndex);
 
		/// <summary>
		/// The constructor is protected so callers cannot create instances; every member is static.
		/// </summary>
		protected Utility()
		{
		}

		/// <summary>
		/// Returns the proper file extension for a file, because IndexOf(".") doesn't handle
		/// Multiple periods correctly
		/// </summary>
		/// <param name="fileName">The file to get the extension for</param>
		/// <returns>A string representing the file extension</returns>
		public static string GetFileType(string fileName)
		{
			//Strip to the last .
			int ndxDot = fileName.LastIndexOf(".");
			// With no dot the result is "". "a.b.cs" gives "cs", and a name ending in a dot also
			// gives "".
			if (ndxDot < 0)
			{
				return "";
			}
			return fileName.Substring(ndxDot+1);
		}

		/// <summary>
		/// Returns the directory (includes the path seperator at the end) of the filename passed in.
		/// If the fileName has no slashes, returns ""
		/// </summary>
		/// <param name="fileName">The file from which to extract the directory</param>
		/// <returns>The directory</returns>
		public static string GetDirectoryFromFileName(string fileName)
		{
			char[] seperators = {'/', '\\'};
			int lastSeparatorIndex = fileName.LastIndexOfAny(seperators);
			if (lastSeparatorIndex < 0)
				return "";
			// Keeps the separator: "a/b/c.aspx" gives "a/b/", and "a\b.cs" gives "a\".
			return fileName.Substring(0, lastSeparatorIndex+1);
		}

		/// <summary>
		/// For a full path, return just the filename, no directory, etc
		/// </summary>
		/// <param name="fullPath">The fullpath of the filename</param>
		/// <returns>The filename with any preceeding directory information removed.</returns>
		public static string GetFileNameFromFullPath(string fullPath)
		{
			char[] seperators = {'/', '\\'};
			int lastSeparatorIndex = fullPath.LastIndexOfAny(seperators);
			
			// With no separator the index is -1, so the whole string is returned.
			return fullPath.Substring(lastSeparatorIndex+1);
		}

		/// <summary>
		/// Tries to return the icon for the constrained filename first, falls back on a default one if something fails
		/// </summary>
		/// <returns>The icon for the file</returns>
		public static Icon GetDefaultIcon(string fileName)
		{
			Icon defaultIcon;
			// Falls back to the embedded Default.ico only when this block throws.
			try
			{
            SHFILEINFO shinfo = new SHFILEINFO();
            Win32.SHGetFileInfo(fileName, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON);
            // The clone owns a copy of the shell's icon, so the shell's handle is destroyed here.
            defaultIcon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
            Win32.DestroyIcon(shinfo.hIcon);
			}
			catch 
			{
				defaultIcon = new Icon(typeof(AspDotNetProjectFtp.MainWindow),"Default.ico");
			}
			return defaultIcon;
		}
	}
}
