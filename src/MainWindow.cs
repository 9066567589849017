/*
 * Main form of a WinForms tool that loads a csproj project into a FileTreeView, lets the user
 * choose which files to send, and opens an UploadWindow that reads the FTP host, user name and
 * password entered here. A project can arrive by drag and drop, by the browse dialog, by the Load
 * button or by picking a remembered path, and each route ends in LoadProjectFile, which fills the
 * tree and enables the selection and upload controls. Project paths and each project's FTP hosts,
 * with user names and encrypted passwords, are held in an XmlDocument. That document is read at
 * construction, updated in memory on each upload and written to disk when the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AspDotNetProjectFtp
{
	// --------------------------------------------------------------------
	/// <summary>
	/// This is the main window for the Upload process.  It allows the user to
	/// enter their FTP info and project path for uploading their files.  It then
	/// allows the user to select the specific files they wish to upload.
	/// </summary>
	public class MainWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Relative path, so the settings file is read and written in the process's current working
		/// directory.
		/// </summary>
		const string _settingsFile = "AspFtpSettings.xml";
		private System.Windows.Forms.GroupBox _mainGroupBox;
		private FileTreeView _projectTreeView;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox _selectDropDown;
		/// <summary>
		/// Set by LoadProjectFile before the tree is populated; null until a project load has been
		/// attempted.
		/// </summary>
		private string _projectDirectory;
		private System.Windows.Forms.Label projectLabel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button _browseForProject;
		private System.Windows.Forms.TextBox _passwordBox;
		private System.Windows.Forms.TextBox _userNameBox;
		private System.Windows.Forms.Button _loadProject;
		/// <summary>
		/// These three are copied from the text boxes only when Upload is clicked, so they hold the
		/// values of the latest upload, not what is currently typed.
		/// </summary>
		private string _ftpSite;
		private string _userName;
		private string _password;
		private System.Windows.Forms.Button _uploadButton;
		private System.Xml.XmlDocument _xmlSettings;
		private System.Xml.XmlNode _xmlRoot;
		private System.Windows.Forms.ComboBox _projectBox;
		private System.Windows.Forms.ComboBox _ftpBox;
		private System.Windows.Forms.Button _aboutButton;

		// --------------------------------------------------------------------
		/// <summary>
		/// Retrieves the project directory for the selected project.
		/// </summary>
		public string ProjectDirectory
		{
			// Null until a project has been loaded.
			get { return _projectDirectory; }
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Retrieves the specified ftp site.
		/// </summary>
		public string FtpSite
		{
			// Null until the Upload button has been clicked.
			get { return _ftpSite; }
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Retrieves the current FTP username.
		/// </summary>
		public string UserName
		{
			get { return _userName; }
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Retrieves the specified password.
		/// </summary>
		public string Password
		{
			get { return _password; }
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Retrieves the FileTreeView object used to display and manage
		/// the files contained in the project.
		/// </summary>
		public FileTreeView ProjectTree
		{
			get { return _projectTreeView; }
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// --------------------------------------------------------------------
		/// <summary>
		/// Default constructor. Performs required constructor operations.
		/// </summary>
		public MainWindow()
		{
			Application.EnableVisualStyles();
			Application.DoEvents();

			// The tree view is added before InitializeComponent adds the top-docked group box.
			// WinForms docks later-added controls first, so the group box takes its strip at the
			// top and the Fill tree gets the space below; the Location set here is overridden by
			// docking.
			_projectTreeView = new FileTreeView( this );
			_projectTreeView.Dock = DockStyle.Fill;
			_projectTreeView.Location = new Point( 104, 248 );
			_projectTreeView.Name = "_projectTreeView";
			_projectTreeView.TabIndex = 2;
			Controls.Add(_projectTreeView);
		
			InitializeComponent();

			DragEnter += new DragEventHandler(OnDragEnter);
			DragDrop += new DragEventHandler(OnDragDrop);

			// Load waits for text in the project box, and Select and Upload wait for a successful
			// LoadProjectFile.
			this._loadProject.Enabled = false;
			this._selectDropDown.Enabled = false;
			this._uploadButton.Enabled = false;

			// Must follow InitializeComponent, because it ends by filling _projectBox.
			InitializeXmlSettings();
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Initializes the xml document object used to save settings
		/// that can be loaded on startup later.
		/// </summary>
		private void InitializeXmlSettings()
		{
			_xmlSettings = new System.Xml.XmlDocument();
			
			// With no settings file, an empty skeleton is built and saved at once, so the file
			// exists from the first run on.
			if( !System.IO.File.Exists( _settingsFile ) )
			{
				// Create all the core document objects
				System.Xml.XmlNode xmlDeclare
					= _xmlSettings.CreateNode( System.Xml.XmlNodeType.XmlDeclaration,
							"", "" );
				_xmlRoot
					= _xmlSettings.CreateNode( System.Xml.XmlNodeType.Element,
							"AspFtpSettings", "");

				// Add the nodes to the document
				_xmlSettings.AppendChild( xmlDeclare );
				_xmlSettings.AppendChild( _xmlRoot );
				SaveXmlSettings();
			}
			else
			{
				_xmlSettings.Load(_settingsFile);
				// The root is found by XPath anywhere in the loaded document; GetProjectNode later
				// appends new Project nodes to it.
				_xmlRoot = _xmlSettings.SelectSingleNode( "//AspFtpSettings" );
			}

			// The project list is filled only here, so paths added during this run appear in the
			// box after a restart.
			PopulateProjectBox();

		}
		// --------------------------------------------------------------------
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing  )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		// --------------------------------------------------------------------
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources
				= new System.Resources.ResourceManager(typeof(MainWindow));
			this._mainGroupBox = new System.Windows.Forms.GroupBox();
			this._aboutButton = new System.Windows.Forms.Button();
			this._projectBox = new System.Windows.Forms.ComboBox();
			this._loadProject = new System.Windows.Forms.Button();
			this._uploadButton = new System.Windows.Forms.Button();
			this._browseForProject = new System.Windows.Forms.Button();
			this.projectLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this._selectDropDown = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this._passwordBox = new System.Windows.Forms.TextBox();
			this._userNameBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this._ftpBox = new System.Windows.Forms.ComboBox();
			this._mainGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _mainGroupBox
			// 
			this._mainGroupBox.Controls.Add(this._aboutButton);
			this._mainGroupBox.Controls.Add(this._projectBox);
			this._mainGroupBox.Controls.Add(this._loadProject);
			this._mainGroupBox.Controls.Add(this._uploadButton);
			this._mainGroupBox.Controls.Add(this._browseForProject);
			this._mainGroupBox.Controls.Add(this.projectLabel);
			this._mainGroupBox.Controls.Add(this.label1);
			this._mainGroupBox.Controls.Add(this._selectDropDown);
			this._mainGroupBox.Controls.Add(this.label2);
			this._mainGroupBox.Controls.Add(this.label3);
			this._mainGroupBox.Controls.Add(this._passwordBox);
			this._mainGroupBox.Controls.Add(this._userNameBox);
			this._mainGroupBox.Controls.Add(this.label4);
			this._mainGroupBox.Controls.Add(this._ftpBox);
			this._mainGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
			this._mainGroupBox.Location = new System.Drawing.Point(2, 2);
			this._mainGroupBox.Name = "_mainGroupBox";
			this._mainGroupBox.Size = new System.Drawing.Size(404, 174);
			this._mainGroupBox.TabIndex = 1;
			this._mainGroupBox.TabStop = false;
			this._mainGroupBox.Text = "Project and FTP Info";
			// 
			// _aboutButton
			// 
			this._aboutButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._aboutButton.Location = new System.Drawing.Point(328, 136);
			this._aboutButton.Name = "_aboutButton";
			this._aboutButton.Size = new System.Drawing.Size(64, 23);
			this._aboutButton.TabIndex = 9;
			this._aboutButton.Text = "About...";
			this._aboutButton.Click += new System.EventHandler(this._aboutButton_Click);
			// 
			// _projectBox
			// 
			this._projectBox.Location = new System.Drawing.Point(72, 24);
			this._projectBox.Name = "_projectBox";
			this._projectBox.Size = new System.Drawing.Size(248, 21);
			this._projectBox.TabIndex = 8;
			this._projectBox.TextChanged += new System.EventHandler(this._projectBox_TextChanged);
			this._projectBox.SelectedIndexChanged += new System.EventHandler(this._projectBox_SelectedIndexChanged);
			// 
			// _loadProject
			// 
			this._loadProject.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._loadProject.Location = new System.Drawing.Point(360, 24);
			this._loadProject.Name = "_loadProject";
			this._loadProject.Size = new System.Drawing.Size(40, 23);
			this._loadProject.TabIndex = 2;
			this._loadProject.Text = "Load";
			this._loadProject.Click += new System.EventHandler(this._loadProject_Click);
			// 
			// _uploadButton
			// 
			this._uploadButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._uploadButton.Location = new System.Drawing.Point(208, 80);
			this._uploadButton.Name = "_uploadButton";
			this._uploadButton.Size = new System.Drawing.Size(184, 48);
			this._uploadButton.TabIndex = 7;
			this._uploadButton.Text = "Upload Selected Files";
			this._uploadButton.Click += new System.EventHandler(this.uploadButton_Click);
			// 
			// _browseForProject
			// 
			this._browseForProject.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._browseForProject.Location = new System.Drawing.Point(328, 24);
			this._browseForProject.Name = "_browseForProject";
			this._browseForProject.Size = new System.Drawing.Size(24, 23);
			this._browseForProject.TabIndex = 1;
			this._browseForProject.Text = "...";
			this._browseForProject.Click += new System.EventHandler(this._browseForProject_Click);
			// 
			// projectLabel
			// 
			this.projectLabel.Location = new System.Drawing.Point(8, 24);
			this.projectLabel.Name = "projectLabel";
			this.projectLabel.Size = new System.Drawing.Size(56, 16);
			this.projectLabel.TabIndex = 3;
			this.projectLabel.Text = "Project";
			this.projectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 144);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Select...";
			// 
			// _selectDropDown
			// 
			this._selectDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._selectDropDown.Location = new System.Drawing.Point(72, 136);
			this._selectDropDown.Name = "_selectDropDown";
			this._selectDropDown.Size = new System.Drawing.Size(248, 21);
			this._selectDropDown.TabIndex = 6;
			this._selectDropDown.SelectedIndexChanged += new System.EventHandler(this.selectDropDown_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "FTP";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 3;
			this.label3.Text = "Password";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _passwordBox
			// 
			this._passwordBox.Location = new System.Drawing.Point(72, 104);
			this._passwordBox.Name = "_passwordBox";
			this._passwordBox.PasswordChar = '*';
			this._passwordBox.Size = new System.Drawing.Size(120, 20);
			this._passwordBox.TabIndex = 5;
			this._passwordBox.Text = "";
			// 
			// _userNameBox
			// 
			this._userNameBox.Location = new System.Drawing.Point(72, 80);
			this._userNameBox.Name = "_userNameBox";
			this._userNameBox.Size = new System.Drawing.Size(120, 20);
			this._userNameBox.TabIndex = 4;
			this._userNameBox.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 80);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "User Name";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _ftpBox
			// 
			this._ftpBox.Location = new System.Drawing.Point(72, 48);
			this._ftpBox.Name = "_ftpBox";
			this._ftpBox.Size = new System.Drawing.Size(248, 21);
			this._ftpBox.TabIndex = 8;
			this._ftpBox.SelectedIndexChanged += new System.EventHandler(this._ftpBox_SelectedIndexChanged);
			// 
			// MainWindow
			// 
			this.AllowDrop = true;
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 478);
			this.Controls.Add(this._mainGroupBox);
			this.DockPadding.All = 2;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(416, 350);
			this.Name = "MainWindow";
			this.Text = "ASP.Net Project Upload";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
			this.Load += new System.EventHandler(this.MainWindow_Load);
			this._mainGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		// --------------------------------------------------------------------
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// STAThread is required for WinForms, because the file dialog and OLE drag and drop
			// need a single-threaded apartment.
			Application.Run( new MainWindow() );
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Called when the user changes the selection drop down.  Decides what files
		/// should be selected based on their selection.
		/// </summary>
		private void selectDropDown_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( _selectDropDown.SelectedItem == null )
				return;

			// Case labels must be constants, so the SelectItems members compared here are
			// compile-time strings matching the items added in MainWindow_Load.
			switch( _selectDropDown.SelectedItem.ToString() )
			{
				case SelectItems.All:
					_projectTreeView.SelectAll();
					break;

				case SelectItems.None:
					_projectTreeView.SelectNone();
					break;

				case SelectItems.Required:
					_projectTreeView.SelectRequired();
					break;

			}

		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Called to initialize the window after it is completely loaded.
		/// </summary>
		private void MainWindow_Load(object sender, System.EventArgs e)
		{
			// Index 0 is Required, which becomes the default choice; LoadProjectFile re-applies
			// whichever choice is current to each newly loaded tree.
			_selectDropDown.Items.Add( SelectItems.Required );
			_selectDropDown.Items.Add( SelectItems.None );
			_selectDropDown.Items.Add( SelectItems.All );
			_selectDropDown.SelectedIndex = 0;

		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Called when an object is dragged over the MainWindow.  It checks to
		/// see if the object being dragged over the window is a data file.  If so,
		/// it allows the MainWindow to accept it.
		/// </summary>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			// Only file drops get an effect; anything else keeps DragDropEffects.None, and the
			// window refuses the drop.
			if( e.Data.GetDataPresent( DataFormats.FileDrop, false ) )
				e.Effect = DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll;
		}

		// --------------------------------------------------------------------
		private void OnDragDrop(object sender, DragEventArgs e)
		{
			// LoadProjectFile reports its own errors, so this catch only sees the exceptions
			// thrown by GetFileNameFromDragDrop.
			try
			{
				string fileName = GetFileNameFromDragDrop( e );
				LoadProjectFile( fileName );
			}
			catch( System.Exception exc )
			{
				Errors.ShowError( this,
					exc.Message, "Error Loading Project From Dropped File" );
			}
		}

		// --------------------------------------------------------------------
		private void LoadProjectFile( string projectFileName )
		{
			try
			{
				// The directory is set first; if PopulateFromProject then throws,
				// _projectDirectory already holds the new path while the box text and buttons are
				// unchanged.
				_projectDirectory =
					Utility.GetDirectoryFromFileName( projectFileName );
				_projectTreeView.PopulateFromProject( projectFileName );
				_projectBox.Text = projectFileName;

				//
				// Select By Required Files
				_uploadButton.Enabled = true;
				_selectDropDown.Enabled = true;
				// Called directly so the current Select choice, Required by default, is applied to
				// the freshly populated tree.
				selectDropDown_SelectedIndexChanged( this, new EventArgs() );
			}
			catch( System.Exception exc )
			{
				Errors.ShowError( this,
					exc.Message, "Error Loading Project From Dropped File" );
			}
		}

		// --------------------------------------------------------------------
		private string GetFileNameFromDragDrop( DragEventArgs e )
		{
			string[] files
				= (string[])e.Data.GetData( DataFormats.FileDrop );
						
			// Dropping two files, say a csproj and a cs file, is refused as a whole rather than
			// using the first one.
			if( files.Length != 1 )
				throw new System.Exception(
					"You can only drop one project at" +
					" a time into this window.  No project was loaded." );
			// only take the first one since there will only be one

			string fileName = files[0];

			// The type check is delegated to Utility.GetFileType; any result other than CsProj
			// throws with a message the drop handler displays.
			if( Utility.GetFileType(fileName) != FileTypes.CsProj )
				throw new System.Exception(
					"Sorry, we only support projects of" +
					" type csproj. No project was loaded.");			

			return fileName;
		}

		// --------------------------------------------------------------------
		private void uploadButton_Click(object sender, EventArgs e)
		{
			// The UploadWindow receives this form and can read these values through the public
			// properties, so they must be set before it is constructed.
			_ftpSite = _ftpBox.Text;
			_userName = _userNameBox.Text;
			_password = _passwordBox.Text;

			// This only changes the in-memory document; it reaches disk in MainWindow_Closing.
			UpdateXmlSettings();
			
			UploadWindow window = new UploadWindow( this );
			window.ShowDialog( this );
			// ShowDialog does not dispose a modal form when it closes, so it is disposed here.
			window.Dispose();
		}

		private void _projectBox_TextChanged(object sender, System.EventArgs e)
		{
			// Any non-empty text enables Load, including spaces only; _loadProject_Click trims and
			// ignores such text.
			_loadProject.Enabled = ( _projectBox.Text != "" );
		}

		// --------------------------------------------------------------------
		private void UpdateXmlSettings()
		{
			string projectPath = _projectBox.Text;
			string hostName = _ftpBox.Text;
			string userName = _userNameBox.Text;
			string password = _passwordBox.Text;

			// For example, project path P and host H either reuse the Project node with path P and
			// its Ftp child with host H, or create them. Either way, that node's user name and
			// encrypted password are then overwritten.
			System.Xml.XmlNode projectNode = GetProjectNode( projectPath );
			System.Xml.XmlNode ftpNode = GetFtpNode( projectNode, hostName );

			ftpNode.Attributes["username"].Value = userName;
			ftpNode.Attributes["password"].Value = ProtectPassword( password );
		}

		// --------------------------------------------------------------------
		// Passwords are kept in the settings file encrypted for the current user, in base 64.
		private static string ProtectPassword( string password )
		{
			// Uses DPAPI with CurrentUser scope: only the same Windows user can decrypt the stored
			// value. Base 64 makes the bytes fit in an XML attribute.
			return System.Convert.ToBase64String(
				System.Security.Cryptography.ProtectedData.Protect(
					System.Text.Encoding.UTF8.GetBytes( password ), null,
					System.Security.Cryptography.DataProtectionScope.CurrentUser ) );
		}

		// --------------------------------------------------------------------
		// A password that does not decrypt, as in a settings file written before passwords were
		// encrypted, is read as plain text.
		private static string UnprotectPassword( string password )
		{
			try
			{
				// Reverses ProtectPassword: base 64 to bytes, DPAPI decrypt, then UTF-8 to text.
				return System.Text.Encoding.UTF8.GetString(
					System.Security.Cryptography.ProtectedData.Unprotect(
						System.Convert.FromBase64String( password ), null,
						System.Security.Cryptography.DataProtectionScope.CurrentUser ) );
			}
			catch( System.FormatException )
			{
				// Text that is not valid base 64 is returned unchanged.
				return password;
			}
			catch( System.Security.Cryptography.CryptographicException )
			{
				// Data that does not decrypt for this user, such as a value written by another
				// account, is also returned unchanged.
				return password;
			}
		}

		// --------------------------------------------------------------------
		private System.Xml.XmlNode FindNodeByAttribute( System.Xml.XmlNodeList nodes,
			string attributeName, string value )
		{
			// Returns the first node whose attribute matches exactly, using case-sensitive ordinal
			// string equality. Nodes lacking the attribute are skipped, and no match or an empty
			// list gives null.
			foreach( System.Xml.XmlNode node in nodes )
			{
				System.Xml.XmlAttribute attribute = node.Attributes[ attributeName ];
				if( attribute != null && attribute.Value == value )
					return node;
			}
			return null;
		}

		// --------------------------------------------------------------------
		private System.Xml.XmlNode GetProjectNode( string projectPath )
		{
			// "//Project" searches the whole document at any depth for a node whose path matches
			// exactly.
			System.Xml.XmlNode projectNode
				= FindNodeByAttribute( _xmlSettings.SelectNodes( "//Project" ),
					"path", projectPath );

			if( projectNode == null )
			{
				projectNode = _xmlSettings.CreateNode(
					System.Xml.XmlNodeType.Element, SettingsTags.PROJECT, "" );
				System.Xml.XmlAttribute pathAttribute =
					_xmlSettings.CreateAttribute( "path" );

				pathAttribute.Value = projectPath;
				projectNode.Attributes.Append( pathAttribute );
				_xmlRoot.AppendChild( projectNode );
			}
			return projectNode;
		}

		// --------------------------------------------------------------------
		private System.Xml.XmlNode GetFtpNode( System.Xml.XmlNode projectNode,
			string ftpHost )
		{
			// The relative XPath selects direct children of this project node, so the same host
			// under two projects gives two separate entries.
			System.Xml.XmlNode ftpNode 
				= FindNodeByAttribute( projectNode.SelectNodes( SettingsTags.FTP ),
					"host", ftpHost );

			if( ftpNode == null )
			{
				ftpNode = _xmlSettings.CreateNode(
					System.Xml.XmlNodeType.Element, SettingsTags.FTP, "" );
				System.Xml.XmlAttribute hostAttribute =
					_xmlSettings.CreateAttribute( "host" );
				System.Xml.XmlAttribute userAttribute =
					_xmlSettings.CreateAttribute( "username" );
				System.Xml.XmlAttribute passwordAttribute =
					_xmlSettings.CreateAttribute( "password" );

				hostAttribute.Value = ftpHost;
				// New entries start with empty username and password attributes, so the attribute
				// indexers in UpdateXmlSettings always find them.
				userAttribute.Value = "";
				passwordAttribute.Value = "";

				ftpNode.Attributes.Append( hostAttribute );
				ftpNode.Attributes.Append( userAttribute );
				ftpNode.Attributes.Append( passwordAttribute );
				projectNode.AppendChild( ftpNode );
			}
			return ftpNode;
		}

		// --------------------------------------------------------------------
		private void SaveXmlSettings()
		{
			_xmlSettings.Save( _settingsFile );
		}

		// --------------------------------------------------------------------
		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// Saves every settings change made during the session; nothing else writes the file
			// after startup.
			SaveXmlSettings();
		}

		// --------------------------------------------------------------------
		private void PopulateProjectBox()
		{
			System.Xml.XmlNodeList projectList =
				_xmlRoot.SelectNodes( "//Project" );

			// Cleared first so repeated calls do not duplicate paths.
			_projectBox.Items.Clear();
			foreach( System.Xml.XmlNode projectNode in projectList )
			{
				_projectBox.Items.Add(
					projectNode.Attributes[ "path" ].Value );
			}
		}

		// --------------------------------------------------------------------
		private void _projectBox_SelectedIndexChanged(object sender,
			System.EventArgs e)
		{
			string projectPath = _projectBox.Text;
			if( projectPath == "" )
				return;

			// The project is loaded even if it has no settings entry; in that case the FTP fields
			// are left as they are.
			LoadProjectFile( projectPath );

			// add the FTP info here also
			System.Xml.XmlNode projectNode =
				FindNodeByAttribute( _xmlSettings.SelectNodes( "//Project" ),
					"path", projectPath );
			if( projectNode == null )
				return;

			PopulateFtpSettings( projectNode );
		}

		// --------------------------------------------------------------------
		private void PopulateFtpSettings( System.Xml.XmlNode projectNode )
		{
			System.Xml.XmlNodeList ftpList =
				projectNode.SelectNodes( SettingsTags.FTP );

			// Box and credentials are cleared first, so no values from the previous project remain
			// when this project has no FTP entries.
			_ftpBox.Items.Clear();
			_passwordBox.Text = "";
			_userNameBox.Text = "";

			if( ftpList.Count == 0 )
				return;

			for( int t = 0; t < ftpList.Count; t++ )
			{
				_ftpBox.Items.Add(
					new FtpHostItem(
					  ftpList[t].Attributes[ "host" ].Value,
					  ftpList[t].Attributes[ "username" ].Value,
					  UnprotectPassword( ftpList[t].Attributes[ "password" ].Value ) ) );
			}
			// Changing SelectedIndex from -1 to 0 raises _ftpBox_SelectedIndexChanged, which fills
			// user name and password from the first host.
			_ftpBox.SelectedIndex = 0;
		}

		// --------------------------------------------------------------------
		private void _loadProject_Click(object sender,
			System.EventArgs e)
		{
			if( _projectBox.Text.Trim() == "" )
				return;
			LoadProjectFile( _projectBox.Text );
		}

		// --------------------------------------------------------------------
		private void _ftpBox_SelectedIndexChanged( object sender,
			System.EventArgs e )
		{
			// A host typed by hand rather than picked leaves SelectedIndex at -1, and then the
			// credential boxes stay untouched.
			if( _ftpBox.SelectedIndex < 0 )
				return;

			FtpHostItem item =
				(FtpHostItem)_ftpBox.Items[ _ftpBox.SelectedIndex ];

			if( item == null )
				return;

			_userNameBox.Text = item.UserName;
			_passwordBox.Text = item.Password;

		}

		private void _aboutButton_Click(object sender, System.EventArgs e)
		{
			AboutBox about = new AboutBox();
			about.ShowDialog( this );
		}

		private void _browseForProject_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFile = new OpenFileDialog();

			openFile.Filter = "C# Project File (*.csproj)|*.csproj";
			openFile.FilterIndex = 1 ;
			// RestoreDirectory puts the working directory back after the dialog closes, which
			// keeps the relative _settingsFile pointing at the same file on save.
			openFile.RestoreDirectory = true ;

			DialogResult res = openFile.ShowDialog( this );

			if( res == DialogResult.OK )
			{
				// Setting the text also raises _projectBox_TextChanged, which enables the Load
				// button.
				_projectBox.Text = openFile.FileName;
				LoadProjectFile( _projectBox.Text );
			}
		}
	}
}
