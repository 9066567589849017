/*
 * Builds a checkable tree of a project's files from the project's XML and reports which files are
 * checked. PopulateFromProject names the root from the Settings AssemblyName. It then adds the
 * files found on disk under each Config OutputPath, and then each Include child by its RelPath.
 * AddPathNode splits each path into folder nodes, and AddSortedNode places folders before files,
 * each group ordered by name. OnCheck spreads user checks up and down the tree, and
 * GetSelectedFiles collects the checked file nodes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;

namespace AspDotNetProjectFtp
{
	public class FileTreeView : TreeView
	{
		private MainWindow _mainWin;
		
		/// <summary>
		/// Its Tag is null, so code reading TreeNodeInfo from tags skips it or must not reach it.
		/// </summary>
		private TreeNode _rootNode;

		/// <summary>
		/// Maps a file type, or "folder", to its position in ImageList, so each icon is added once.
		/// </summary>
		private Hashtable _iconIndexes;

		private bool _isProjectLoaded;
		public bool IsProjectLoaded
		{
			get {return _isProjectLoaded;}
		}
		
		public FileTreeView(MainWindow mainWin)
		{
			_mainWin = mainWin;

			CheckBoxes	= true;
			Sorted		= false;
		
			ImageList = new ImageList();
			ImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;

			// AfterCheck also fires for programmatic changes; OnCheck filters those out by their
			// action.
			AfterCheck += new TreeViewEventHandler( OnCheck );

			_iconIndexes = new Hashtable();

			// store the closed folder icon and send it to the image list.
			Icon folderIcon = new Icon( this._mainWin.GetType(), "ClosedFolder.ico");
			ImageList.Images.Add( folderIcon );
			// The folder icon is the first image added, hence index 0.
			_iconIndexes[ "folder" ] = 0;

			_isProjectLoaded = false;
		}

		public void SelectAll()
		{
			ApplyFunctionToAll( new NodeFunction( CheckNode ) );
		}
		public void SelectNone()
		{
			ApplyFunctionToAll( new NodeFunction( UnCheckNode ) );
		}
		
		public void SelectRequired()
		{
			ApplyFunctionToAll( new NodeFunction( CheckIfRequired ) );
		}

		public ArrayList GetSelectedFiles()
		{
			ArrayList selectedFiles = new ArrayList();
			// Depth-first from the root, so the list follows tree order: folders first, then files
			// by name.
			AddNodesBelowToList( ref selectedFiles, _rootNode );
			return selectedFiles;
		}

		private void AddNodesBelowToList( ref ArrayList list, TreeNode node )
		{
			TreeNodeInfo nodeInfo = (TreeNodeInfo)node.Tag;
			// Folder nodes and the untagged root are never returned, even when checked.
			if ( nodeInfo != null && !nodeInfo.IsFolder && node.Checked )
			{
				list.Add( nodeInfo );
			}

			foreach( TreeNode childNode in node.Nodes )
			{
				AddNodesBelowToList( ref list, childNode );
			}
		}

		private void ApplyFunctionToAll( NodeFunction Func)
		{
			foreach( TreeNode childNode in Nodes )
			{
				ApplyFunctionToAllBelow( childNode, Func );
			}
		}

		private void ApplyFunctionToAllAbove( TreeNode node, NodeFunction Func )
		{
			Func(node);
			if (node.Parent != null)
			{
				ApplyFunctionToAllAbove( node.Parent, Func );
			}
		}
		
		private void ApplyFunctionToAllBelow( TreeNode node, NodeFunction Func )
		{
			Func(node);

			foreach( TreeNode childNode in node.Nodes )
			{
				ApplyFunctionToAllBelow( childNode, Func );
			}
		}

		private void CheckNode( TreeNode node )
		{
			node.Checked = true;
		}
		
		private void UnCheckNode( TreeNode node )
		{
			node.Checked = false;
		}

		private void CheckIfRequired( TreeNode node )
		{
			TreeNodeInfo nodeInfo = (TreeNodeInfo)node.Tag;
			if (nodeInfo == null)
			{
				// The root has no Tag, so SelectRequired leaves its check state unchanged.
				return;
			}
			node.Checked = nodeInfo.IsRunRequired;
		}

		public void PopulateFromProject( string fileName )
		{
			Cursor curCursor = Cursor;
			Cursor = Cursors.WaitCursor;

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load( fileName );

				// If Settings or AssemblyName is missing, this throws before the old tree is
				// cleared, so the previous tree and IsProjectLoaded stay as they were.
				XmlNode settingsNode = xmlDoc.SelectSingleNode("//Settings");
				string projName = settingsNode.Attributes["AssemblyName"].Value;

				// Cleared with the old tree, so a load that fails from here on leaves no project loaded.
				_isProjectLoaded = false;
				Nodes.Clear();
				Nodes.Add(new TreeNode(projName));
				_rootNode = Nodes[0];

				AddOutputFileNodes( xmlDoc, _rootNode );

				XmlNode includeNode = xmlDoc.SelectSingleNode("//Include");
				AddXmlChildrenToTreeView( includeNode, _rootNode );
				
				CollapseAll();
				_rootNode.Expand();
				_rootNode.EnsureVisible();

				// Set only after every step above succeeds.
				_isProjectLoaded = true;
			}
			catch (Exception e)
			{
				// Restores the cursor before rethrowing; finally restores it again as well.
				Cursor = curCursor;
				throw e;
			}
			finally
			{
				Cursor = curCursor;
			}
		}

		private void AddOutputFileNodes(XmlDocument xmlDoc, TreeNode parentNode)
		{
			SetCollection.Set outputDirs = new SetCollection.Set();
			
			XmlNodeList configNodes = xmlDoc.SelectNodes("//Config");
			foreach( XmlNode cfgNode in configNodes )
			{
				outputDirs.Add( cfgNode.Attributes["OutputPath"].Value );
			}
			
			foreach( string rootPath in outputDirs)
			{
				// Plain concatenation, so ProjectDirectory or OutputPath must supply the
				// separator.
				string fullDir = _mainWin.ProjectDirectory + rootPath;
				if (Directory.Exists(fullDir))
				{
					string[] files = Directory.GetFiles(fullDir);
					for (int i=0; i < files.Length; i++)
					{
						string fileName = Utility.GetFileNameFromFullPath(files[i]);
						
						// For example, output path "bin\" and the disk file "App.dll" give
						// "bin\App.dll", which becomes an App.dll leaf under a "bin" folder node.
						string fullRelPath = rootPath + fileName;
						TreeNodeInfo nodeInfo = new TreeNodeInfo( files[i],
							fullRelPath, true, false);
						AddPathNode(_rootNode, fullRelPath, nodeInfo );

					}
				}
			}
		}

		private void AddXmlChildrenToTreeView( XmlNode inXmlNode, TreeNode inTreeNode )
		{
			XmlNode xmlChildNode;

			// Find the file names two levels in.  Add them to current nodes.
			XmlNodeList nodeList = inXmlNode.ChildNodes;
			for( int i = 0 ; i <= nodeList.Count - 1; i++) 
			{
				xmlChildNode = inXmlNode.ChildNodes[i];

				string relPath = xmlChildNode.Attributes["RelPath"].Value;
				// Only a BuildAction of "Content" counts as a file here. Every Include child must
				// carry both attributes, or this line throws.
				bool isFile = (xmlChildNode.Attributes["BuildAction"].Value == "Content");

				TreeNodeInfo nodeInfo = new TreeNodeInfo( _mainWin.ProjectDirectory + relPath, relPath, isFile, false );

				AddPathNode(_rootNode, relPath, nodeInfo );
			}
		}

		private void AddPathNode( TreeNode parentNode, string fileName, TreeNodeInfo nodeInfo )
		{
			// Look for a path separator.
			char[] pathSeparators = {'/', '\\'};
			// Only the first separator is used; the rest of the path recurses one level down.
			int slashInd = fileName.IndexOfAny(pathSeparators);
			
			// Case 1:	We need to add path stuff
			if (slashInd > 0)
			{
				string parentName = fileName.Substring(0, slashInd);
				string childName = fileName.Substring(slashInd + 1);
				// look for parent Node
				TreeNode parentFolderNode = FindNode(parentNode, parentName);
				if (parentFolderNode == null)
				{
					// Case 2:	we need to add a path component
					parentFolderNode = new TreeNode("__" + parentName);
					parentFolderNode.Text = parentName;
					parentFolderNode.ImageIndex = (int)_iconIndexes[ "folder" ];
					parentFolderNode.SelectedImageIndex = parentFolderNode.ImageIndex;
					
					TreeNodeInfo subPathInfo = new TreeNodeInfo( _mainWin.ProjectDirectory + parentName,
						parentName, true, true );
					parentFolderNode.Tag = subPathInfo;

					AddSortedNode( parentNode, parentFolderNode );

					AddPathNode( parentFolderNode, childName, nodeInfo );
				}
				else
				{
					AddPathNode( parentFolderNode, childName, nodeInfo );
				}
			}
			else // Case 3:	No path needed
			{
				// add file node
				TreeNode newNode = new TreeNode( fileName );
				
				newNode.ImageIndex = GetImageIndex( nodeInfo.FullPath );
				newNode.SelectedImageIndex = newNode.ImageIndex;
				newNode.Text = fileName;

				newNode.Tag = nodeInfo;

				AddSortedNode( parentNode, newNode );
			}
		}
		/// <summary>
		/// Ranks folders before files, then by String.Compare on the text. Both nodes must carry a
		/// TreeNodeInfo tag.
		/// </summary>
		private bool GreaterThan(TreeNode lhs, TreeNode rhs)
		{
			TreeNodeInfo lhNode = (TreeNodeInfo) lhs.Tag;
			TreeNodeInfo rhNode = (TreeNodeInfo) rhs.Tag;

			// folders are less than files
			if ( lhNode.IsFolder && !rhNode.IsFolder )
				return false;

			// files are greater than folders
			if ( !lhNode.IsFolder && rhNode.IsFolder )
				return true;

			return ( String.Compare(lhs.Text, rhs.Text) > 0 );
		}

		/// <summary>
		/// Inserts childNode before the first sibling that is greater, so equal names keep their
		/// arrival order. Existing children must have a non-null Tag.
		/// </summary>
		private void AddSortedNode( TreeNode parentNode, TreeNode childNode )
		{
			// For example, with children [folder "img", file "b.aspx"], inserting file "a.aspx":
			// the folder is not greater than it, "b.aspx" is, so it is inserted at index 1.
			for(int i=0; i<parentNode.Nodes.Count; i++)
			{
				if (GreaterThan(parentNode.Nodes[i], childNode))
				{
					parentNode.Nodes.Insert(i, childNode);
					return;
				}
			}
			parentNode.Nodes.Add(childNode);
		}
		/// <summary>
		/// Returns the first direct child whose Text matches exactly, or null if none does.
		/// </summary>
		private TreeNode FindNode( TreeNode parentNode, string childName)
		{
			for (int i=0; i < parentNode.Nodes.Count; i++)
			{
				if (parentNode.Nodes[i].Text == childName)
				{
					return parentNode.Nodes[i];
				}
			}
			
			return null;
		}

		private int GetImageIndex( string fileName )
		{
			// For example, with only the folder icon at 0, the first ".aspx" file adds its icon at
			// index 1, and later ".aspx" files reuse 1.
			string extension = Utility.GetFileType( fileName );
			if (_iconIndexes.ContainsKey( extension ))
			{
				return (int)_iconIndexes[ extension ];
			}
			
			// default
			Icon fileIcon = Utility.GetDefaultIcon( fileName );
			ImageList.Images.Add(fileIcon);
			int newIndex = ImageList.Images.Count - 1;
			
			_iconIndexes[ extension ] = newIndex;

			return newIndex;
		}

		private delegate void NodeFunction( TreeNode node );

		private void OnCheck( object sender, TreeViewEventArgs e)
		{
			// The checks made below fire AfterCheck with Unknown; skipping them stops endless
			// recursion.
			if (e.Action != TreeViewAction.Unknown)
			{
				TreeNode checkedNode = e.Node;
				if (checkedNode.Checked)
				{
					ApplyFunctionToAllBelow( checkedNode, new NodeFunction( CheckNode ) );
					// Checking a file also checks every ancestor, so its folders stay consistent
					// with it.
					ApplyFunctionToAllAbove( checkedNode, new NodeFunction( CheckNode ) );
				}
				else
				{
					ApplyFunctionToAllBelow( checkedNode, new NodeFunction( UnCheckNode ) );

					if (checkedNode.Parent == null)
					{
						return;
					}
					int numChecked = 0;
					foreach( TreeNode siblingNode in checkedNode.Parent.Nodes )
					{
						if (siblingNode.Checked)
						{
							numChecked ++;
						}
					}
					// The parent is unchecked only when no sibling, including this node, is still
					// checked.
					if (numChecked == 0)
					{
						checkedNode.Parent.Checked = false;
						// The call is repeated with ByMouse so the unchecking keeps climbing
						// through ancestors whose children are now all unchecked.
						OnCheck( this, new TreeViewEventArgs( checkedNode.Parent, TreeViewAction.ByMouse ) );
					}
				}
			}
		}

	}
}
