/*
 * Carries one project tree node's data. UploadWindow reads FullPath as the local file to send and
 * RelativePath as its remote FTP name. The values are set only through the four-argument
 * constructor.
 */
namespace AspDotNetProjectFtp
{
	/// <summary>
	/// Summary description for TreeNodeInfo.
	/// </summary>
	public class TreeNodeInfo
	{
		///<summary> The requiredness flag </summary>
		private bool _isRunRequired;

		private bool _isFolder;

		private string _fullPath;

		private string _relPath;

		public bool IsRunRequired
		{
			get
			{
				return _isRunRequired;
			}
		}

		public bool IsFolder
		{
			get
			{
				return _isFolder;
			}
		}

		public string FullPath
		{
			get
			{
				return _fullPath;
			}
		}

		public string RelativePath
		{
			get
			{
				return _relPath;
			}
		}

		/// <summary>
		/// Leaves both paths null and both flags false.
		/// </summary>
		public TreeNodeInfo()
		{
		}

		public TreeNodeInfo(string fullPath, string relPath, bool isRunRequired, bool isFolder)
		{
			_fullPath = fullPath;
			_relPath = relPath;
			_isRunRequired = isRunRequired;
			_isFolder = isFolder;
		}
	}
}
