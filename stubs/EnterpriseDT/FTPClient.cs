// Stand-in for the outside EnterpriseDT.Net.Ftp library, which no registry serves: only the
// members that UploadWindow calls, handing the work on to the FluentFTP package.
using System;
using System.Net;
using FluentFTP;

namespace EnterpriseDT.Net.Ftp
{
	public enum FTPTransferType
	{
		BINARY
	}

	public enum FTPConnectMode
	{
		PASV
	}

	/// <summary>
	/// An FTP client whose remote paths are relative to the current folder. Paths may use either
	/// separator; they are sent with '/'.
	/// </summary>
	public class FTPClient
	{
		private FtpClient _client;
		private FTPTransferType _transferType;
		private FTPConnectMode _connectMode;

		public FTPClient(string remoteHost, int controlPort)
		{
			_client = new FtpClient(remoteHost, controlPort);
		}

		public FTPTransferType TransferType
		{
			get { return _transferType; }
			set
			{
				_transferType = value;
				_client.Config.UploadDataType = FtpDataType.Binary;
			}
		}

		public FTPConnectMode ConnectMode
		{
			get { return _connectMode; }
			set
			{
				_connectMode = value;
				_client.Config.DataConnectionType = FtpDataConnectionType.PASV;
			}
		}

		/// <summary>
		/// Connects and logs in; a refused login throws.
		/// </summary>
		public void Login(string user, string password)
		{
			_client.Credentials = new NetworkCredential(user, password);
			_client.Connect();
		}

		public void Chdir(string dir)
		{
			_client.SetWorkingDirectory(ToFtpPath(dir));
		}

		/// <summary>
		/// Lists the names in a folder. Throws when the folder does not exist.
		/// </summary>
		public string[] Dir(string dirname)
		{
			string path = ToFtpPath(dirname);
			if (!_client.DirectoryExists(path))
			{
				throw new InvalidOperationException("No such folder: " + path);
			}
			return _client.GetNameListing(path);
		}

		public void Mkdir(string dir)
		{
			if (!_client.CreateDirectory(ToFtpPath(dir), false))
			{
				throw new InvalidOperationException("Could not create folder " + dir);
			}
		}

		public void Put(string localPath, string remoteFile)
		{
			FtpStatus status = _client.UploadFile(localPath, ToFtpPath(remoteFile), FtpRemoteExists.Overwrite, false);
			if (status != FtpStatus.Success)
			{
				throw new InvalidOperationException("Could not upload " + remoteFile);
			}
		}

		public void Quit()
		{
			_client.Disconnect();
		}

		private static string ToFtpPath(string path)
		{
			return path.Replace('\\', '/');
		}
	}
}
