using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using SetCollection;

namespace AspDotNetProjectFtp
{
	/// <summary>
	/// Summary description for UploadWindow.
	/// </summary>
	public class UploadWindow : Form
	{
		private MainWindow _mainWin;
		private System.Windows.Forms.Label _statusLabel;
		private System.Windows.Forms.StatusBar _statusBar;
		private System.Windows.Forms.Button _cancelButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		string _remoteFolder;

		/// <summary>
		/// The thread to execute the upload
		/// </summary>
		System.Threading.Thread _uploadThread;

		/// <summary>
		/// The FTP connection, closed by RunUpload however the upload ends
		/// </summary>
		EnterpriseDT.Net.Ftp.FTPClient _ftp;

		Set _goodDirectories;
		private System.Windows.Forms.ProgressBar _progressBar;

		public UploadWindow(MainWindow mainWin)
		{
			_mainWin = mainWin;

			InitializeComponent();

			_remoteFolder = "";

			_statusBar.Text = "Ready";

			_goodDirectories = new Set();

			_progressBar.Value = 0;
		}

		/// <summary>
		/// Runs ExecuteUpload on the thread started in UploadWindow_Load, then disconnects, however
		/// it ended: done, an early return or an abort when the window closes.
		/// </summary>
		private void RunUpload()
		{
			try
			{
				ExecuteUpload();
			}
			finally
			{
				//disconnect
				if (_ftp != null)
				{
					_ftp.Quit();
				}
			}
		}

		/// <summary>
		/// ExecuteUpload runs on its own thread, so it changes this window through here, on the
		/// thread of the main window, which outlives this one. Once this window is disposed, the
		/// changes are dropped.
		/// </summary>
		private void OnWindowThread(MethodInvoker change)
		{
			_mainWin.Invoke(new MethodInvoker(delegate
			{
				if (!IsDisposed)
				{
					change();
				}
			}));
		}

		/// <summary>
		/// Runs on the thread started in UploadWindow_Load. A connect, login or folder failure
		/// shows an error and returns early, leaving the window open.
		/// </summary>
		private void ExecuteUpload()
		{
			string ftpSite = _mainWin.FtpSite;

			int lastSlash = ftpSite.LastIndexOf("//");
			if (lastSlash >= 0)
			{
				ftpSite = ftpSite.Substring(lastSlash+2);
			}

			// Trailing separators go first, so the folder gets exactly one '/' appended below.
			while (ftpSite.Length > 0 && (ftpSite[ftpSite.Length - 1]=='/' || ftpSite[ftpSite.Length-1]=='\\'))
			{
				ftpSite = ftpSite.Substring(0, ftpSite.Length-1);
			}

			if ( (lastSlash=ftpSite.IndexOf("/")) >= 0 )
			{
				_remoteFolder = ftpSite.Substring(lastSlash+1);
				_remoteFolder += "/";
				ftpSite = ftpSite.Substring(0, lastSlash);
			}

			ArrayList selectedFiles = (ArrayList)_mainWin.Invoke(new Func<ArrayList>(_mainWin.ProjectTree.GetSelectedFiles));

			EnterpriseDT.Net.Ftp.FTPClient ftp;

			try
			{
				OnWindowThread(delegate { _statusBar.Text = "Connecting..."; });
				// The port is always 21.
				_ftp = ftp = new EnterpriseDT.Net.Ftp.FTPClient(ftpSite, 21);
				OnWindowThread(delegate { _statusBar.Text = "Connected, Logging in..."; });
				ftp.Login(_mainWin.UserName, _mainWin.Password);
				// Binary mode sends files unchanged. In passive mode the client opens the data
				// connection.
				ftp.TransferType = EnterpriseDT.Net.Ftp.FTPTransferType.BINARY;
				ftp.ConnectMode=EnterpriseDT.Net.Ftp.FTPConnectMode.PASV;
			}
			catch (Exception e)
			{
				OnWindowThread(delegate { Errors.ShowError(this, e.Message, "Error Connecting to FTP"); });
				return;
			}

			// The folder is created if missing and then made current, so each RelativePath below
			// resolves against it.
			if (_remoteFolder != "")
			{
				try
				{
					OnWindowThread(delegate { _statusBar.Text = "Logged in, Changing Directory to " + _remoteFolder; });
					// The folder ends in '/', so all of it counts as the directory to create.
					VerifyDirectoryStructure(_remoteFolder, ftp);
					ftp.Chdir(_remoteFolder);
				}
				catch
				{
					OnWindowThread(delegate { Errors.ShowError(this, "Could not change directory to " + _remoteFolder, "Error Uploading Files"); });
					return;
				}
			}

			OnWindowThread(delegate
			{
				_statusBar.Text = "Logged in, uploading...";

				_statusLabel.Text = "Uploading...";
			});

			int count = selectedFiles.Count;
			int uploadedCount=0;
			OnWindowThread(delegate
			{
				_progressBar.Minimum = 0;
				_progressBar.Maximum = count;
				_progressBar.Value = 0;
				_progressBar.Step = 1;
			});

			// A failed file is reported and skipped. The bar still steps, so it reaches Maximum
			// even when some uploads fail.
			foreach (TreeNodeInfo item in selectedFiles)
			{
				try
				{
					OnWindowThread(delegate { _statusBar.Text = "Uploading " + item.RelativePath + "..."; });

					// Parent folders must exist before Put.
					VerifyDirectoryStructure(item.RelativePath, ftp);

					ftp.Put(item.FullPath, item.RelativePath);
					OnWindowThread(delegate { _statusBar.Text = "Sucessfully uploaded " + item.RelativePath + "!"; });
					uploadedCount++;
				}
				catch(Exception e)
				{
					OnWindowThread(delegate
					{
						_statusBar.Text = "Error Uploading " + item.RelativePath + " with error " + e.Message;
						Errors.ShowError(this, "Error Uploading " + item.RelativePath + " with error " + e.Message, "Error uploading");
					});
				}
				OnWindowThread(new MethodInvoker(_progressBar.PerformStep));
			}

			OnWindowThread(delegate
			{
				_statusBar.Text = "Sucessfully Uploaded " + uploadedCount.ToString() + " of " + count.ToString() + " files!";
				_statusLabel.Text = "Success!";
				_cancelButton.Text = "OK";
			});
		}

		/// <summary>
		/// Verifies the directory structure and creates any directories that do not exist,
		/// going through each directory of the path and creating it if necessary
		/// </summary>
		/// <param name="relPath">The relative (to the project workspace) path of the file to send</param>
		/// <param name="ftp">The ftp client instance to send this file with</param>
		protected void VerifyDirectoryStructure(string relPath, EnterpriseDT.Net.Ftp.FTPClient ftp)
		{
			string dir = Utility.GetDirectoryFromFileName(relPath);

			if (dir == "") return;//no need to verify, it is in the root directory

			// Each prefix is cached with both separators, so a later path matches whichever form
			// it uses. Example: "a/b/" caches "a/" and "a\", then "a/b/" and "a\b\".
			if (_goodDirectories.Contains(dir))
			{
				return;  //This directory is known good, so don't check it again
			}

			string[] directories = dir.Split('/', '\\');
			string unixPath = "";
			string windowsPath = "";

			for (int i=0; i<directories.Length; i++)
			{
				unixPath   = unixPath   + directories[i] + "/";
				windowsPath= windowsPath+ directories[i] + "\\";
				// Any Dir failure means the folder is missing. If Mkdir then throws, the caller's
				// catch reports it.
				try
				{
					//Try getting the directory list
					ftp.Dir(unixPath);
				}
				catch
				{
					//If something fails (the directory doesn't exist), create it
					ftp.Mkdir(unixPath);
				}

				//This directory is definately known good, because it either existed or is now created, 
				_goodDirectories.Add(unixPath);
				_goodDirectories.Add(windowsPath);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UploadWindow));
			this._statusLabel = new System.Windows.Forms.Label();
			this._cancelButton = new System.Windows.Forms.Button();
			this._statusBar = new System.Windows.Forms.StatusBar();
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// statusLabel
			// 
			this._statusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this._statusLabel.Location = new System.Drawing.Point(16, 24);
			this._statusLabel.Name = "_statusLabel";
			this._statusLabel.Size = new System.Drawing.Size(240, 24);
			this._statusLabel.TabIndex = 0;
			this._statusLabel.Text = "Initializing...";
			// 
			// cancelButton
			// 
			this._cancelButton.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._cancelButton.Location = new System.Drawing.Point(104, 96);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.TabIndex = 1;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// statusBar
			// 
			this._statusBar.Location = new System.Drawing.Point(0, 136);
			this._statusBar.Name = "_statusBar";
			this._statusBar.Size = new System.Drawing.Size(288, 22);
			this._statusBar.TabIndex = 2;
			this._statusBar.Text = "statusBar1";
			// 
			// progressBar
			// 
			this._progressBar.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this._progressBar.Location = new System.Drawing.Point(16, 48);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Size = new System.Drawing.Size(256, 40);
			this._progressBar.TabIndex = 3;
			// 
			// UploadWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(288, 158);
			this.Controls.Add(this._progressBar);
			this.Controls.Add(this._statusBar);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._statusLabel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "UploadWindow";
			this.Text = "Upload Status";
			this.Load += new System.EventHandler(this.UploadWindow_Load);
			this.Closed += new System.EventHandler(this.UploadWindow_Closed);
			this.ResumeLayout(false);
		}
		#endregion
		
		private void UploadWindow_Load(object sender, System.EventArgs e)
		{
			// The upload starts once the form loads, on its own thread.
			_uploadThread = new Thread(new ThreadStart(RunUpload));
			_uploadThread.Start();
		}

		private void UploadWindow_Closed(object sender, System.EventArgs e)
		{
			// Closing the window, by Cancel or its close box, stops the upload.
			_uploadThread.Abort();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Abort stops the upload wherever it is; RunUpload then disconnects.
			_uploadThread.Abort();
			Exit();
		}

		private void Exit()
		{
			Close();
		}

	}
}
