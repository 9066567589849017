/*
 * Shared string constants grouped in empty structs: a URI, a project file type, tree selection
 * labels and settings tag names.
 */
namespace AspDotNetProjectFtp
{
	#region Constants
	public struct Constants
	{
		public const string URI = "http://aspftp-tool.example/aspftp";
	}
	#endregion

	#region FileTypes
	public struct FileTypes
	{
		/// <summary>
		/// Has no leading dot, the form Utility.GetFileType returns.
		/// </summary>
		public const string CsProj = "csproj";
	}
	#endregion

	#region TreeView Items
	public struct SelectItems
	{
		public const string All = "All";
		public const string None = "None";
		public const string Required = "Only Required Files";
	}
	#endregion

	#region Settings
	public struct SettingsTags
	{
		public const string PROJECT	= "Project";
		public const string FTP		= "FtpHost";
	}

	#endregion

}
