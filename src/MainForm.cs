/*
 * Main window of a small IDE. It keeps a build project as a tree whose root is a ProjectInfo node,
 * with targets, actions and file sets beneath it. It loads and saves that tree as an XML build
 * file and opens source editor windows, which it tracks by title in the Windows table and lists
 * under the Windows menu. It builds by writing a batch file that runs csant and then shows csant's
 * error output. The handlers share pinfo, filename, changed and Windows, and Windows exists only
 * after MainForm_Load has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using System.IO;

namespace PCSharpIDE
{
	public class MainForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem MainMenu_File;
		private System.Windows.Forms.MenuItem MainMenu_Project;
		private System.Windows.Forms.MenuItem MainMenu_Project_Settings;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem MainMenu_File_Exit;
		public System.Windows.Forms.TreeNode node_Root;
		public System.Windows.Forms.TreeNode node_Targets;
		private System.Windows.Forms.MenuItem MainMenu_Project_AddTarget;
		private System.Windows.Forms.MenuItem MainMenu_Project_DeleteSelected;
		private System.Windows.Forms.MenuItem MainMenu_Project_EditSelected;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem MainMenu_Project_Build;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.MenuItem MainMenu_File_OpenSelected;
		private System.Windows.Forms.MenuItem MainMenu_File_SaveProject;
		private System.Windows.Forms.MenuItem MainMenu_File_LoadProject;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem MainMenu_File_OpenFile;
		private System.Windows.Forms.MenuItem menuItem9;
		public System.Windows.Forms.MenuItem MainMenu_Windows;
		/// <summary>
		/// Root node of the tree and the project model itself. It is replaced on load and on New
		/// Project, and SaveProject serializes the whole project from it.
		/// </summary>
		public ProjectInfo pinfo;
		/// <summary>
		/// Maps a window title to its form: "Project" to this form, and a file path or untitledN to
		/// a SrcEditorForm. UpdateWindowsMenu casts every value other than "Project" to
		/// SrcEditorForm, so only editors may be added under other keys.
		/// </summary>
		public Hashtable Windows;
		/// <summary>
		/// Path of the project file; null means the project has never been saved. Main sets it from
		/// the command line before the form loads, so MainForm_Load can open it.
		/// </summary>
		public String filename = null;
		private MenuItem MainMenu_File_SaveProjectAs;
		private MenuItem MainMenu_File_NewFile;
		private MenuItem MainMenu_File_NewProject;
		private MenuItem MainMenu_Project_Run;
		private TabPage Tab_Project;
		private TabPage Tab_Output;
		private MenuItem MainMenu_Project_AddAction;
		private MenuItem MainMenu_Project_AddAction_Delete;
		private MenuItem MainMenu_Project_AddAction_Compile;

		/// <summary>
		/// Set by the editing handlers and cleared only by SaveProject. After the user answers Yes
		/// to the save prompt, a value that is still true means the save did not happen, because
		/// Save As was dismissed.
		/// </summary>
		private bool changed = false;

		public MainForm()	
		{
			InitializeComponent();
		}
   
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.MainMenu_File = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_NewProject = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_LoadProject = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_SaveProject = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_SaveProjectAs = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_NewFile = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_OpenFile = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_OpenSelected = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.MainMenu_File_Exit = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_AddTarget = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_AddAction = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_AddAction_Delete = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_AddAction_Compile = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_EditSelected = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_DeleteSelected = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_Build = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_Run = new System.Windows.Forms.MenuItem();
			this.MainMenu_Project_Settings = new System.Windows.Forms.MenuItem();
			this.MainMenu_Windows = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.Tab_Project = new System.Windows.Forms.TabPage();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.Tab_Output = new System.Windows.Forms.TabPage();
			this.textBox1 = new System.Windows.Forms.TextBox();
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.Add(this.MainMenu_File);
			this.MainMenu.MenuItems.Add(this.MainMenu_Project);
			this.MainMenu.MenuItems.Add(this.MainMenu_Windows);
			// 
			// MainMenu_File
			// 
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_NewProject);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_LoadProject);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_SaveProject);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_SaveProjectAs);
			this.MainMenu_File.MenuItems.Add(this.menuItem9);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_NewFile);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_OpenFile);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_OpenSelected);
			this.MainMenu_File.MenuItems.Add(this.menuItem7);
			this.MainMenu_File.MenuItems.Add(this.MainMenu_File_Exit);
			this.MainMenu_File.Text = "File";
			this.MainMenu_File.Click += new System.EventHandler(this.MainMenu_File_Click);
			// 
			// MainMenu_File_NewProject
			// 
			this.MainMenu_File_NewProject.Text = "New Project";
			this.MainMenu_File_NewProject.Click += new System.EventHandler(this.MainMenu_File_NewProject_Click);
			// 
			// MainMenu_File_LoadProject
			// 
			this.MainMenu_File_LoadProject.Text = "Load Project...";
			this.MainMenu_File_LoadProject.Click += new System.EventHandler(this.MainMenu_File_LoadProject_Click);
			// 
			// MainMenu_File_SaveProject
			// 
			this.MainMenu_File_SaveProject.Text = "Save Project";
			this.MainMenu_File_SaveProject.Click += new System.EventHandler(this.MainMenu_File_SaveProject_Click);
			// 
			// MainMenu_File_SaveProjectAs
			// 
			this.MainMenu_File_SaveProjectAs.Text = "Save Project As...";
			this.MainMenu_File_SaveProjectAs.Click += new System.EventHandler(this.MainMenu_File_SaveProjectAs_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "-";
			// 
			// MainMenu_File_NewFile
			// 
			this.MainMenu_File_NewFile.Text = "New File";
			this.MainMenu_File_NewFile.Click += new System.EventHandler(this.MainMenu_File_NewFile_Click);
			// 
			// MainMenu_File_OpenFile
			// 
			this.MainMenu_File_OpenFile.Text = "Open File...";
			this.MainMenu_File_OpenFile.Click += new System.EventHandler(this.MainMenu_File_OpenFile_Click);
			// 
			// MainMenu_File_OpenSelected
			// 
			this.MainMenu_File_OpenSelected.Text = "Open Selected";
			this.MainMenu_File_OpenSelected.Click += new System.EventHandler(this.MainMenu_File_OpenSelected_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "-";
			// 
			// MainMenu_File_Exit
			// 
			this.MainMenu_File_Exit.Text = "Exit";
			this.MainMenu_File_Exit.Click += new System.EventHandler(this.MainMenu_File_Exit_Click);
			// 
			// MainMenu_Project
			// 
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_AddTarget);
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_AddAction);
			this.MainMenu_Project.MenuItems.Add(this.menuItem4);
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_EditSelected);
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_DeleteSelected);
			this.MainMenu_Project.MenuItems.Add(this.menuItem3);
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_Build);
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_Run);
			this.MainMenu_Project.MenuItems.Add(this.MainMenu_Project_Settings);
			this.MainMenu_Project.Text = "Project";
			// 
			// MainMenu_Project_AddTarget
			// 
			this.MainMenu_Project_AddTarget.Text = "Add Target...";
			this.MainMenu_Project_AddTarget.Click += new System.EventHandler(this.MainMenu_Project_AddTarget_Click);
			// 
			// MainMenu_Project_AddAction
			// 
			this.MainMenu_Project_AddAction.Enabled = false;
			this.MainMenu_Project_AddAction.MenuItems.Add(this.MainMenu_Project_AddAction_Delete);
			this.MainMenu_Project_AddAction.MenuItems.Add(this.MainMenu_Project_AddAction_Compile);
			this.MainMenu_Project_AddAction.Text = "Add Action";
			this.MainMenu_Project_AddAction.Click += new System.EventHandler(this.MainMenu_Project_AddAction_Click);
			// 
			// MainMenu_Project_AddAction_Delete
			// 
			this.MainMenu_Project_AddAction_Delete.Text = "Delete file(s)";
			this.MainMenu_Project_AddAction_Delete.Click += new System.EventHandler(this.MainMenu_Project_AddAction_Delete_Click);
			// 
			// MainMenu_Project_AddAction_Compile
			// 
			this.MainMenu_Project_AddAction_Compile.Text = "Compile";
			this.MainMenu_Project_AddAction_Compile.Click += new System.EventHandler(this.MainMenu_Project_AddAction_Compile_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "-";
			// 
			// MainMenu_Project_EditSelected
			// 
			this.MainMenu_Project_EditSelected.Text = "Edit Selected...";
			this.MainMenu_Project_EditSelected.Click += new System.EventHandler(this.MainMenu_Project_EditSelected_Click);
			// 
			// MainMenu_Project_DeleteSelected
			// 
			this.MainMenu_Project_DeleteSelected.Enabled = false;
			this.MainMenu_Project_DeleteSelected.Text = "Delete Selected";
			this.MainMenu_Project_DeleteSelected.Click += new System.EventHandler(this.MainMenu_Project_DeleteSelected_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// MainMenu_Project_Build
			// 
			this.MainMenu_Project_Build.Text = "Build";
			this.MainMenu_Project_Build.Click += new System.EventHandler(this.MainMenu_Project_Build_Click);
			// 
			// MainMenu_Project_Run
			// 
			this.MainMenu_Project_Run.Text = "Run";
			this.MainMenu_Project_Run.Click += new System.EventHandler(this.MainMenu_Project_Run_Click);
			// 
			// MainMenu_Project_Settings
			// 
			this.MainMenu_Project_Settings.Enabled = false;
			this.MainMenu_Project_Settings.Text = "Settings...";
			this.MainMenu_Project_Settings.Click += new System.EventHandler(this.MainMenu_Project_Settings_Click);
			// 
			// MainMenu_Windows
			// 
			this.MainMenu_Windows.Text = "Windows";
			this.MainMenu_Windows.Popup += new System.EventHandler(this.MainMenu_Windows_Popup);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.Tab_Project);
			this.tabControl1.Controls.Add(this.Tab_Output);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 270);
			// 
			// Tab_Project
			// 
			this.Tab_Project.Controls.Add(this.treeView1);
			this.Tab_Project.Location = new System.Drawing.Point(4, 4);
			this.Tab_Project.Size = new System.Drawing.Size(232, 244);
			this.Tab_Project.Text = "Project Structure";
			// 
			// treeView1
			// 
			this.treeView1.ContextMenu = this.contextMenu1;
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(-1, -1);
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(242, 250);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.Add(this.menuItem1);
			this.contextMenu1.MenuItems.Add(this.menuItem2);
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Add";
			this.menuItem1.Click += new System.EventHandler(this.MainMenu_Project_AddTarget_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Delete";
			this.menuItem2.Click += new System.EventHandler(this.MainMenu_Project_DeleteSelected_Click);
			// 
			// Tab_Output
			// 
			this.Tab_Output.Controls.Add(this.textBox1);
			this.Tab_Output.Location = new System.Drawing.Point(4, 4);
			this.Tab_Output.Size = new System.Drawing.Size(232, 244);
			this.Tab_Output.Text = "Compiler Output";
			// 
			// textBox1
			// 
			this.textBox1.AcceptsReturn = true;
			this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.textBox1.Location = new System.Drawing.Point(-1, -1);
			this.textBox1.Multiline = true;
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox1.Size = new System.Drawing.Size(242, 250);
			this.textBox1.Text = "";
			this.textBox1.WordWrap = false;
			// 
			// MainForm
			// 
			this.Controls.Add(this.tabControl1);
			this.Menu = this.MainMenu;
			this.Text = "Pocket C# IDE";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
		}
		
		static void Main(string[] args) 
		{
			MainForm mainwin = new MainForm();
			
			// The first command-line argument is taken as the project path, and LoadProject reads
			// it later in MainForm_Load.
			if (args.Length > 0){
				mainwin.filename = args[0];
			}
			
			Application.Run(mainwin);
		}
		
		private void MainMenu_File_Exit_Click(object sender, System.EventArgs e)
		{
			// Close the form, which closes the application.
			this.Close();
		}

		// This event is sent after the form is shown.
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// With no file given, the tree starts with a fresh root node named "new project".
			if (filename == null){
				this.treeView1.Nodes.Add(pinfo = new ProjectInfo("new project"));
					
			} else {
				LoadProject();
			}
			// Built after the project is in place, with this form registered under "Project" so it
			// shows up in the Windows menu.
			Windows = new Hashtable();
			Windows.Add("Project",this);
			UpdateWindowsMenu();
		}
		private void MainMenu_Project_Settings_Click(object sender, System.EventArgs e)
		{
		}

		private void MainMenu_File_Click(object sender, System.EventArgs e)
		{
			
		}

		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Also wired to the tree's context menu "Add". The target is added only if the dialog
		/// leaves a non-empty Name. changed is set even when nothing was added.
		/// </summary>
		private void MainMenu_Project_AddTarget_Click(object sender, System.EventArgs e)
		{
			// Create target settings form to edit settings for new target
			TargetSettingsForm settingsform = new TargetSettingsForm();
			// Create new target
			TargetInfo newTarget = new TargetInfo();
			
			// Show form
			settingsform.mainform = this;
			settingsform.tinfo = newTarget;
			settingsform.IsNew = true;
			settingsform.ShowDialog();
			
			//Only if user pressed 'Ok'
			if (settingsform.tinfo.Name != "") {
				// Add it
				pinfo.Nodes.Add(newTarget);
			}
			changed = true;
		}

		private void MainMenu_Project_DeleteSelected_Click(object sender, System.EventArgs e)
		{
			// delete selected node (if it is an action)
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return; // Don't delete null node :)
			// The root has no Parent, so node.Parent.Nodes would fail for it. Any other node is
			// removed together with its whole subtree.
			if (node != pinfo){ // Don't delete pinfo (element of treeView1.Nodes)
				node.Parent.Nodes.Remove(node);
				changed = true;
			}
		}

		private void MainMenu_Project_EditSelected_Click(object sender, System.EventArgs e)
		{
			// Edit selected node
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			
			// Each dialog gets the node itself and edits it in place. File nodes, meaning children
			// of a FileSet, open in the source editor instead. changed is set whatever the dialog
			// did.
			if (node is ProjectInfo) // Dialog for project settings
			{
				ProjectSettingsForm projectsettings = new ProjectSettingsForm();
				projectsettings.mainform = this;
				projectsettings.ShowDialog();
			}
			// If selected node is a target - TargetSettingsForm
			else if (node is TargetInfo)
			{
				TargetSettingsForm settingsform = new TargetSettingsForm();
				settingsform.mainform = this;
				settingsform.tinfo = (TargetInfo)node;
				settingsform.ShowDialog();				
			}
			else if (node is DelAction)
			{
				DelActionForm delform = new DelActionForm();
				delform.mainform = this;
				delform.ainfo = (DelAction)node;
				delform.ShowDialog();
			}
			else if (node is CompileAction)
			{
				CompileActionForm delform = new CompileActionForm();
				delform.mainform = this;
				delform.ainfo = (CompileAction)node;
				delform.ShowDialog();
			}
			else if (node is FileSet)
			{
				FileSetForm delform = new FileSetForm();
				delform.mainform = this;
				delform.fileset = (FileSet)node;
				delform.ShowDialog();
			}
			else if (node.Parent is FileSet)
			{					// For file nodes - edit text
				MainMenu_File_OpenSelected_Click(sender, e);
			}
			changed = true;
		}

		
		/// <summary>
		/// Starts the process and blocks until it exits, since uint.MaxValue is the infinite wait.
		/// When show is true, \temp\bb is deleted first so stale output from an earlier run is not
		/// shown, and afterwards each of its lines is appended to the output box. Errors during the
		/// delete or the read are ignored, and the return value is 0 in every case.
		/// </summary>
		private int RunAndWait(String cmd, String p, bool show){
			if (show)
				try {
					File.Delete("\\temp\\bb");
				} catch (Exception e) {
					
				}
			IntPtr process = OpenNETCF.WinAPI.Core.CreateProcess(cmd, p);
			OpenNETCF.WinAPI.Core.WaitForSingleObject(process, uint.MaxValue);
			if (show)
				try {
				StreamReader sr = File.OpenText("\\temp\\bb");
				String line;
				while ((line = sr.ReadLine()) != null){
					textBox1.Text += line + "\r\n";
				}
				sr.Close();
				} catch (Exception e) {
				}
			return 0;
		}

		private void MainMenu_Project_Build_Click(object sender, System.EventArgs e)
		{
			// Save before build
			MainMenu_File_SaveProject_Click(null, null);
			
			// Saving first means a first-time build goes through Save As. If that dialog is
			// dismissed, filename stays null and no build runs.
			if (filename == null) return;
			
			// Switch to output tab
			tabControl1.SelectedIndex = 1;
			
			textBox1.Text = "Build started...\r\n";
			
			// Run CSAnt
			// CSAnt path + filename
			String p =  @"\program files\pocket c#";
			// The batch puts the Pocket C# folder on the path and runs csant on the project.
			// Standard output goes to \temp\aa and errors to \temp\bb, and only bb is shown. For
			// example, for \My Documents\p.csant the second line reads: csant -f "\My
			// Documents\p.csant" >\temp\aa 2>\temp\bb.
			using (StreamWriter ba = new StreamWriter(@"\temp\cc.bat")){
				ba.WriteLine("set path=" + p);
				ba.WriteLine("csant -f \"" + filename + "\" >\\temp\\aa 2>\\temp\\bb");
			}
			
			RunAndWait("cmd.exe", @"/c \temp\cc.bat", true);

			textBox1.Text += "Build finished";
		}

		/// <summary>
		/// Only acts on children of a FileSet. Such a node's Tag holds the file path and is looked
		/// up as a key in Windows. An editor that is already open is brought forward instead of
		/// opening a second one.
		/// </summary>
		private void MainMenu_File_OpenSelected_Click(object sender, System.EventArgs e)
		{
			// For file nodes - edit text
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			TreeNode parent = node.Parent;
			if (parent is FileSet){
				if (Windows.ContainsKey(node.Tag)) {
					((Form)Windows[node.Tag]).Show();
					((Form)Windows[node.Tag]).Activate();
					return;
				}
				SrcEditorForm srced = new SrcEditorForm();
				srced.mainform = this;
				srced.Show();
				srced.LoadFile((String)node.Tag);
				// The entry is keyed by the editor's filename as LoadFile leaves it.
				Windows.Add(srced.filename,srced);
				UpdateWindowsMenu(); 
			}
		}

		/// <summary>
		/// Parses the whole file and rebuilds the model from the document element through
		/// ProjectInfo.FromXml. It then replaces the tree contents. changed is not touched here,
		/// and exceptions from parsing propagate to the caller.
		/// </summary>
		private void LoadProject(){
			// If filename to project is null - do nothing
			if (filename == null) return;
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			
			XmlElement node = doc.DocumentElement;
			pinfo = (ProjectInfo)ProjectInfo.FromXml(node);
			treeView1.Nodes.Clear();
			treeView1.Nodes.Add(pinfo);
		}
		
		/// <summary>
		/// Writes the tree produced by pinfo.ToXml as the document element to filename, which must
		/// be set, and clears changed.
		/// </summary>
		private void SaveProject(){
			XmlDocument doc = new XmlDocument();
			// Save pinfo to xml node
			doc.AppendChild(pinfo.ToXml(doc));
			doc.Save(filename);
			changed = false;
		}
		private void MainMenu_File_SaveProject_Click(object sender, System.EventArgs e)
		{
			if (filename == null){
				MainMenu_File_SaveProjectAs_Click(null, null);
				return;
			}
			SaveProject();
		}

		private void MainMenu_File_LoadProject_Click(object sender, System.EventArgs e)
		{
			FileChooseForm file = new FileChooseForm();
			
			file.filetypes = new FileChooseForm.filetype[2];
			file.filetypes[0].name = "CSAnt Build Files";
			file.filetypes[0].mask = new String[]{"*.csant"};
			file.filetypes[1].name = "All Files";
			file.filetypes[1].mask = new String[]{"*.*"};			
				
			file.Mode = FileChooseForm.FileChooseMode.fcmOpen;
			
			file.ShowDialog();
			
			// A null Filename means the dialog was dismissed.
			if (file.Filename == null) return;
			filename = file.Filename;
			LoadProject();
		}
		
		/// <summary>
		/// Rebuilds the Windows menu from the keys of Windows, using each key as the item text that
		/// MainMenu_Windows_Item_Click looks up later. It also asks every editor to rebuild its own
		/// menu, so all the open windows list the same set. Hashtable key order is not defined, so
		/// the item order may vary.
		/// </summary>
		public void UpdateWindowsMenu(){
			Menu.MenuItemCollection items;
			items = MainMenu_Windows.MenuItems;
			items.Clear();
			foreach(String k in Windows.Keys){
				MenuItem i = new MenuItem();
				i.Click += new System.EventHandler(this.MainMenu_Windows_Item_Click);
				i.Text = k;
				items.Add(i);
				if (!k.Equals("Project")) {
					((SrcEditorForm)Windows[k]).UpdateWindowsMenu();
				}
			}
		}
		
		public void MainMenu_Windows_Item_Click(Object sender, System.EventArgs e){
			// The item text is the Windows key that UpdateWindowsMenu assigned.
			String text = ((MenuItem)sender).Text;
			((Form)Windows[text]).Show();
			((Form)Windows[text]).Activate(); // Mono's Show leaves a shown window where it is
		}

		private void MainMenu_Windows_Popup(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Works like OpenSelected but for any file picked in the dialog, keyed by the chosen path.
		/// </summary>
		private void MainMenu_File_OpenFile_Click(object sender, System.EventArgs e)
		{
			FileChooseForm file = new FileChooseForm();
			file.Mode = FileChooseForm.FileChooseMode.fcmOpen;
			file.filetypes = new FileChooseForm.filetype[3];
			
			file.filetypes[0].name = "Source Files";
			file.filetypes[0].mask = new String[]{"*.cs"};
			file.filetypes[1].name = "Text Files";
			file.filetypes[1].mask = new String[]{"*.txt"};
			file.filetypes[2].name = "All Files";
			file.filetypes[2].mask = new String[]{"*.*"};
			
			file.ShowDialog();
			
			if (file.Filename == null) return;
			
			if (Windows.ContainsKey(file.Filename)) {
				((Form)Windows[file.Filename]).Show();
				((Form)Windows[file.Filename]).Activate();
				return;
			}
			
			SrcEditorForm srced = new SrcEditorForm();
			srced.mainform = this;
			srced.Show();
			srced.LoadFile(file.Filename);
			Windows.Add(file.Filename,srced);
			UpdateWindowsMenu();
			
		}

		private void MainMenu_File_SaveProjectAs_Click(object sender, System.EventArgs e)
		{
			FileChooseForm file = new FileChooseForm();
			
			file.filetypes = new FileChooseForm.filetype[2];
			file.filetypes[0].name = "CSAnt Build Files";
			file.filetypes[0].mask = new String[]{"*.csant"};
			file.filetypes[1].name = "All Files";
			file.filetypes[1].mask = new String[]{"*.*"};
			
			// Starts the dialog at the current project's folder and file name when there is one.
			if (filename != null){
				file.startdir = FileChooseForm.DirFromPath(filename);
				file.startfile = FileChooseForm.NameFromPath(filename);
			}
			
			file.Mode = FileChooseForm.FileChooseMode.fcmSaveAs;
			
			file.ShowDialog();
			
			if (file.Filename == null) return;
			filename = file.Filename;				
			SaveProject();
			
		}

		private void MainMenu_File_NewFile_Click(object sender, System.EventArgs e)
		{
			SrcEditorForm srced = new SrcEditorForm();
			srced.mainform = this;
			String t;
			int count = 1;
			while(Windows.Contains(t=String.Format("untitled{0}",count))) count++;
			srced.filename = t;
			srced.Show();
			Windows.Add(srced.filename,srced);
			UpdateWindowsMenu();
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Yes saves, and closing is cancelled if changed is still set, meaning Save As was
			// dismissed. Cancel keeps the form open, and No closes it without saving.
			if (changed) {
				DialogResult res;
				if ((res = MessageBox.Show("Save changes?", this.filename, MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))== DialogResult.Yes) {
					MainMenu_File_SaveProject_Click(null, null);
					e.Cancel = changed;
					return;
				}
				
				
				if (res == DialogResult.Cancel) {
					e.Cancel = true;
					return;
				}
			}			
		}

		private void MainMenu_File_NewProject_Click(object sender, System.EventArgs e)
		{
			// Uses the same prompt as closing. Returns without resetting if the save did not
			// happen or the user chose Cancel.
			if (changed) {
				DialogResult res;
				if ((res = MessageBox.Show("Save changes?", this.filename, MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))== DialogResult.Yes) {
					MainMenu_File_SaveProject_Click(null, null);
					if (changed) return;
				}
				
				
				if (res == DialogResult.Cancel) {
					return;
				}
			}			
			this.filename = null;
			this.pinfo = new ProjectInfo("new project");
			treeView1.Nodes.Clear();
			treeView1.Nodes.Add(pinfo);
		}

		
		private void MainMenu_Project_Run_Click(object sender, System.EventArgs e)
		{
			string exefile = null;
			// Runs only when a CompileAction is selected. Its "output" argument has each ${key}
			// replaced from the project's Props. For example, "${bin}\app.exe" with bin = "\apps"
			// becomes "\apps\app.exe". The process is started and not waited on.
			if (treeView1.SelectedNode is CompileAction){
				exefile = (string)((CompileAction)treeView1.SelectedNode).Args["output"];
				foreach(string key in pinfo.Props.Keys)
				   exefile = exefile.Replace("${"+key+"}", (string)pinfo.Props[key]);
			}
			
			if (exefile != null)
			try{
				OpenNETCF.WinAPI.Core.CreateProcess(exefile, "");
			} catch (Exception ex){
				MessageBox.Show("Some error occured while trying to run '"+exefile+"'", "Error running app", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
			} else {
				MessageBox.Show("Can't determine executable file name", "Error running app", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
			}
		}

		private void MainMenu_Project_AddAction_Click(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// The new action goes under the selected node, which is a target because Add Action is
		/// enabled only for TargetInfo nodes. It is added only if its "file" argument is non-empty
		/// after the dialog.
		/// </summary>
		private void MainMenu_Project_AddAction_Delete_Click(object sender, EventArgs e)
		{
			// Create action form to edit settings for new action
			DelActionForm actionform = new DelActionForm();
			// Create new action
			DelAction newAction = new DelAction();
			
			// Show form
			actionform.mainform = this;
			actionform.ainfo = newAction;
			actionform.IsNew = true;
			actionform.ShowDialog();
			
			//Only if user pressed 'Ok'
			if (((String)actionform.ainfo.Args["file"]) != "") {
				// Add it
				treeView1.SelectedNode.Nodes.Add(newAction);
			}
			changed = true;
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			// Add Action is enabled only for targets, and Delete Selected only for actions and
			// targets.
			MainMenu_Project_AddAction.Enabled = (node is TargetInfo);
			MainMenu_Project_DeleteSelected.Enabled = (node is ActionInfo) || (node is TargetInfo);
		}

		/// <summary>
		/// Like the delete action, the new node is added under the selected target, and only if its
		/// "output" argument is non-empty after the dialog.
		/// </summary>
		private void MainMenu_Project_AddAction_Compile_Click(object sender, EventArgs e)
		{
			// Create action form to edit settings for new action
			CompileActionForm actionform = new CompileActionForm();
			// Create new action
			CompileAction newAction = new CompileAction(true);
			
			// Show form
			actionform.mainform = this;
			actionform.ainfo = newAction;
			actionform.IsNew = true;
			actionform.ShowDialog();
			
			//Only if user pressed 'Ok'
			if (((String)actionform.ainfo.Args["output"]) != "") {
				// Add it
				treeView1.SelectedNode.Nodes.Add(newAction);
			}
			changed = true;
		}
	}
}
