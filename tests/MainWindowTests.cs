using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using Thread = System.Threading.Thread;
using ThreadState = System.Threading.ThreadState;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AspDotNetProjectFtp.Tests
{
	/// <summary>
	/// Drives MainWindow through its controls and events. Each test runs in a temp folder of its
	/// own, made the current directory, where the window keeps AspFtpSettings.xml.
	/// </summary>
	public class MainWindowTests : IDisposable
	{
		private string _dir;
		private string _oldDir;

		public MainWindowTests()
		{
			_oldDir = Environment.CurrentDirectory;
			_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(_dir);
			Environment.CurrentDirectory = _dir;
			// A control touched from a thread other than its own then throws, as under a debugger.
			Control.CheckForIllegalCrossThreadCalls = true;
		}

		public void Dispose()
		{
			Control.CheckForIllegalCrossThreadCalls = false;
			Environment.CurrentDirectory = _oldDir;
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void StartWritesEmptySettings()
		{
			using (MainWindow win = new MainWindow())
			{
				XmlDocument settings = new XmlDocument();
				settings.Load("AspFtpSettings.xml");
				Assert.Equal("AspFtpSettings", settings.DocumentElement.Name);
			}
		}

		[Fact]
		public void LoadShowsFoldersFirstAndChecksRequiredFiles()
		{
			MainWindow win = Open();
			Load(win, MakeProject());

			TreeNode root = win.ProjectTree.Nodes[0];
			Assert.Equal("WebApp", root.Text);
			Assert.Equal("bin images Default.aspx Default.aspx.cs", Names(root.Nodes));
			Assert.Equal("WebApp.dll", root.Nodes[0].Nodes[0].Text);
			Assert.Equal("bin\\WebApp.dll images\\logo.gif Default.aspx", Selected(win));
			win.Close();
		}

		[Fact]
		public void SelectListAndClicksChooseFiles()
		{
			MainWindow win = Open();
			Load(win, MakeProject());
			ComboBox select = Find<ComboBox>(win, "_selectDropDown");

			select.SelectedItem = SelectItems.All;
			Assert.Equal("bin\\WebApp.dll images\\logo.gif Default.aspx Default.aspx.cs", Selected(win));
			select.SelectedItem = SelectItems.None;
			Assert.Equal("", Selected(win));
			select.SelectedItem = SelectItems.Required;
			Assert.Equal("bin\\WebApp.dll images\\logo.gif Default.aspx", Selected(win));

			select.SelectedItem = SelectItems.None;
			TreeNode root = win.ProjectTree.Nodes[0];
			TreeNode images = root.Nodes[1];
			Click(win.ProjectTree, images.Nodes[0], true);
			Assert.True(images.Checked && root.Checked);
			Assert.False(root.Nodes[0].Checked);
			Assert.Equal("images\\logo.gif", Selected(win));

			Click(win.ProjectTree, images.Nodes[0], false);
			Assert.False(images.Checked || root.Checked);
			win.Close();
		}

		[Fact]
		public void UploadSendsCheckedFilesIntoTheirFolders()
		{
			string project = MakeProject();
			DialogCloser closer = UploadToOwnServer(project, "secret");

			Assert.Equal("Sucessfully Uploaded 3 of 3 files!", closer.Closed[0]);
			string site = Path.Combine(_dir, "ftp", "site");
			string projectDir = Path.GetDirectoryName(project);
			foreach (string file in new string[] {"bin/WebApp.dll", "images/logo.gif", "Default.aspx"})
			{
				Assert.Equal(File.ReadAllBytes(Path.Combine(projectDir, file)), File.ReadAllBytes(Path.Combine(site, file)));
			}
			Assert.False(File.Exists(Path.Combine(site, "Default.aspx.cs")));
		}

		[Fact]
		public void WrongPasswordEndsInErrorAndUploadsNothing()
		{
			DialogCloser closer = UploadToOwnServer(MakeProject(), "wrong");

			Assert.Equal("Error Connecting to FTP", closer.Closed[0]);
			Assert.False(Directory.Exists(Path.Combine(_dir, "ftp", "site")));
		}

		[Fact]
		public void ClosingTheUploadWindowStopsTheUpload()
		{
			MainWindow win = Open();
			Load(win, MakeProject());
			// A host that never answers keeps the upload connecting until the window is closed.
			TcpListener host = new TcpListener(IPAddress.Loopback, 21);
			host.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			host.Start();
			try
			{
				DialogCloser closer = Upload(win, "secret", true);
				Thread upload = (Thread)typeof(UploadWindow).GetField("_uploadThread",
					BindingFlags.Instance | BindingFlags.NonPublic).GetValue(closer.Forms[0]);
				Assert.NotEqual((ThreadState)0,
					upload.ThreadState & (ThreadState.AbortRequested | ThreadState.Aborted | ThreadState.Stopped));
			}
			finally
			{
				host.Stop();
			}
			win.Close();
		}

		[Fact]
		public void ClosingRemembersProjectAndLogin()
		{
			MainWindow win = Open();
			string project = MakeProject();
			Load(win, project);
			// No server listens in this test: the upload fails, but the login is kept before it starts.
			Upload(win, "secret");
			win.Close();

			XmlDocument settings = new XmlDocument();
			settings.Load("AspFtpSettings.xml");
			XmlNode host = settings.SelectSingleNode("//Project/FtpHost");
			Assert.Equal(project, host.ParentNode.Attributes["path"].Value);
			Assert.Equal("ftp://127.0.0.1/site/", host.Attributes["host"].Value);
			Assert.NotEqual("secret", host.Attributes["password"].Value);

			MainWindow next = Open();
			ComboBox projects = Find<ComboBox>(next, "_projectBox");
			Assert.Equal(project, projects.Items[0]);
			projects.SelectedIndex = 0;
			Assert.True(next.ProjectTree.IsProjectLoaded);
			Assert.Equal("ftp://127.0.0.1/site/", Find<ComboBox>(next, "_ftpBox").Text);
			Assert.Equal("user", Find<TextBox>(next, "_userNameBox").Text);
			Assert.Equal("secret", Find<TextBox>(next, "_passwordBox").Text);
			next.Close();
		}

		[Fact]
		public void AboutBoxOpensWithItsResources()
		{
			MainWindow win = Open();
			using (DialogCloser closer = new DialogCloser())
			{
				Find<Button>(win, "_aboutButton").PerformClick();
				AboutBox about = (AboutBox)closer.Forms[0];
				Assert.NotNull(about.Icon);
				Assert.NotNull(Find<PictureBox>(about, "pictureBox1").Image);
			}
			win.Close();
		}

		[Fact]
		public void DropLoadsOnlyOneProjectFile()
		{
			MainWindow win = Open();
			string project = MakeProject();
			using (DialogCloser closer = new DialogCloser())
			{
				Drop(win, project, project);
				Drop(win, Path.Combine(_dir, "proj", "Default.aspx"));
				Assert.Equal(2, closer.Closed.Count);
				Assert.False(win.ProjectTree.IsProjectLoaded);

				Drop(win, project);
				Assert.Equal(2, closer.Closed.Count);
				Assert.True(win.ProjectTree.IsProjectLoaded);
			}
			win.Close();
		}

		[Fact]
		public void ProjectWithoutSettingsFailsToLoad()
		{
			MainWindow win = Open();
			string project = Path.Combine(_dir, "Empty.csproj");
			File.WriteAllText(project, "<VisualStudioProject><CSHARP /></VisualStudioProject>");
			using (DialogCloser closer = new DialogCloser())
			{
				Load(win, project);
				Assert.Equal("Error Loading Project From Dropped File", closer.Closed[0]);
			}
			Assert.False(win.ProjectTree.IsProjectLoaded);
			Assert.False(Find<Button>(win, "_uploadButton").Enabled);
			win.Close();
		}

		[Fact]
		public void PathHelpersTakeEitherSeparator()
		{
			Assert.Equal("a/b\\", Utility.GetDirectoryFromFileName("a/b\\c.aspx"));
			Assert.Equal("", Utility.GetDirectoryFromFileName("c.aspx"));
			Assert.Equal("c.aspx", Utility.GetFileNameFromFullPath("a\\b/c.aspx"));
			Assert.Equal("csproj", Utility.GetFileType("a.b/c.d.csproj"));
			Assert.Equal("", Utility.GetFileType("a\\readme"));
		}

		/// <summary>
		/// A Visual Studio 2003 style web project: output in bin\, Content and Compile files, one of
		/// them in a folder.
		/// </summary>
		private string MakeProject()
		{
			string dir = Path.Combine(_dir, "proj");
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			Directory.CreateDirectory(Path.Combine(dir, "images"));
			File.WriteAllBytes(Path.Combine(dir, "bin/WebApp.dll"), new byte[] {77, 90, 0, 255});
			File.WriteAllBytes(Path.Combine(dir, "images/logo.gif"), new byte[] {71, 73, 70, 0, 13, 10});
			File.WriteAllText(Path.Combine(dir, "Default.aspx"), "<html></html>\r\n");
			File.WriteAllText(Path.Combine(dir, "Default.aspx.cs"), "class Default {}");
			string project = Path.Combine(dir, "WebApp.csproj");
			File.WriteAllText(project, "<VisualStudioProject><CSHARP ProjectType=\"Web\"><Build>" +
				"<Settings AssemblyName=\"WebApp\"><Config Name=\"Debug\" OutputPath=\"bin\\\" /></Settings>" +
				"</Build><Files><Include>" +
				"<File RelPath=\"Default.aspx.cs\" BuildAction=\"Compile\" />" +
				"<File RelPath=\"images\\logo.gif\" BuildAction=\"Content\" />" +
				"<File RelPath=\"Default.aspx\" BuildAction=\"Content\" />" +
				"</Include></Files></CSHARP></VisualStudioProject>");
			return project;
		}

		private static MainWindow Open()
		{
			MainWindow win = new MainWindow();
			win.Show();
			return win;
		}

		private static void Load(MainWindow win, string project)
		{
			Find<ComboBox>(win, "_projectBox").Text = project;
			Find<Button>(win, "_loadProject").PerformClick();
		}

		/// <summary>
		/// Fills in the host and login, clicks Upload and waits for the upload window's result.
		/// </summary>
		private static DialogCloser Upload(MainWindow win, string password, bool closeAtOnce = false)
		{
			Find<ComboBox>(win, "_ftpBox").Text = "ftp://127.0.0.1/site/";
			Find<TextBox>(win, "_userNameBox").Text = "user";
			Find<TextBox>(win, "_passwordBox").Text = password;
			using (DialogCloser closer = new DialogCloser())
			{
				closer.CloseAtOnce = closeAtOnce;
				Find<Button>(win, "_uploadButton").PerformClick();
				return closer;
			}
		}

		/// <summary>
		/// Loads the project and uploads it as "user" to an FTP server of the test's own, serving
		/// the folder ftp in the test's folder.
		/// </summary>
		private DialogCloser UploadToOwnServer(string project, string password)
		{
			using (new FtpServer(Path.Combine(_dir, "ftp")))
			{
				MainWindow win = Open();
				Load(win, project);
				DialogCloser closer = Upload(win, password);
				win.Close();
				return closer;
			}
		}

		private static void Drop(Form win, params string[] files)
		{
			DragEventArgs args = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0,
				DragDropEffects.Copy, DragDropEffects.Copy);
			Invoke(win, typeof(Control), "OnDragDrop", args);
		}

		/// <summary>
		/// Sets a check box and raises AfterCheck as a mouse click does.
		/// </summary>
		private static void Click(TreeView tree, TreeNode node, bool check)
		{
			node.Checked = check;
			Invoke(tree, typeof(TreeView), "OnAfterCheck", new TreeViewEventArgs(node, TreeViewAction.ByMouse));
		}

		private static void Invoke(object target, Type type, string method, EventArgs args)
		{
			type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] {args});
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		private static string Names(TreeNodeCollection nodes)
		{
			ArrayList names = new ArrayList();
			foreach (TreeNode node in nodes)
			{
				names.Add(node.Text);
			}
			return String.Join(" ", (string[])names.ToArray(typeof(string)));
		}

		private static string Selected(MainWindow win)
		{
			ArrayList paths = new ArrayList();
			foreach (TreeNodeInfo info in win.ProjectTree.GetSelectedFiles())
			{
				paths.Add(info.RelativePath);
			}
			return String.Join(" ", (string[])paths.ToArray(typeof(string)));
		}
	}

	/// <summary>
	/// While the test thread waits in a dialog, closes each form that opens over the main window
	/// once it has shown its result, and keeps the forms and what they said: a message box's
	/// caption, the upload window's status. The upload window is left open until its upload ends
	/// or an error box has shown, then closed with its button, as a user would.
	/// </summary>
	class DialogCloser : IDisposable
	{
		public ArrayList Forms = new ArrayList();
		public ArrayList Closed = new ArrayList();
		/// <summary>Closes the upload window as soon as it opens, as its close box does.</summary>
		public bool CloseAtOnce;
		private Timer _timer = new Timer();
		private DateTime _deadline = DateTime.Now.AddSeconds(60);

		public DialogCloser()
		{
			_timer.Interval = 50;
			_timer.Tick += new EventHandler(OnTick);
			_timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (form is MainWindow || Forms.Contains(form))
				{
					continue;
				}
				bool timedOut = DateTime.Now > _deadline;
				if (form is UploadWindow)
				{
					Button button = (Button)form.Controls.Find("_cancelButton", true)[0];
					if (button.Text != "OK" && Closed.Count == 0 && !timedOut && !CloseAtOnce)
					{
						continue;
					}
					Closed.Add(form.Controls.Find("_statusBar", true)[0].Text);
					form.BeginInvoke(CloseAtOnce ? new MethodInvoker(form.Close) : new MethodInvoker(button.PerformClick));
				}
				else
				{
					Closed.Add(form.Text);
					form.BeginInvoke(new MethodInvoker(form.Close));
				}
				Forms.Add(form);
			}
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}

	/// <summary>
	/// Debian's pyftpdlib on 127.0.0.1 port 21, the port the program fixes, with user "user" and
	/// password "secret", serving a folder for the length of a test.
	/// </summary>
	class FtpServer : IDisposable
	{
		private Process _process;

		public FtpServer(string root)
		{
			Directory.CreateDirectory(root);
			ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3",
				"-m pyftpdlib -i 127.0.0.1 -p 21 -w -u user -P secret -d " + root);
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			_process = Process.Start(start);
			_process.BeginErrorReadLine();
			for (DateTime deadline = DateTime.Now.AddSeconds(20); ; Thread.Sleep(100))
			{
				try
				{
					new TcpClient("127.0.0.1", 21).Close();
					return;
				}
				catch (SocketException)
				{
					if (DateTime.Now > deadline || _process.HasExited)
					{
						throw;
					}
				}
			}
		}

		public void Dispose()
		{
			_process.Kill();
			_process.WaitForExit();
		}
	}
}
