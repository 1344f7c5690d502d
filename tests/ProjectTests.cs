/*
 * Drives the main window through the UI helper. Each test writes project files into its own temp
 * folder and starts a MainForm on one. It queues dialog or message-box answers before calling a
 * handler by name, because the call blocks until the modal dialog closes. It then checks the
 * project tree, pinfo, filename or the saved file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace PCSharpIDE.Tests
{
	/// <summary>
	/// The main window's project commands: start, new, load, save, exit, add and edit.
	/// </summary>
	public class ProjectTests : InTempDir
	{
		/// <summary>
		/// The tests rely on this layout: target "build" is the project's first child and its
		/// default. Its delete action is Nodes[0] and its compile action is Nodes[1], which holds a
		/// fileset with one file and one arg.
		/// </summary>
		public const string Sample =
			"<project name=\"hello\" default=\"build\">" +
			"<property name=\"out\" value=\"/tmp/hello\" />" +
			"<target name=\"build\">" +
			"<delete file=\"${out}/hello.exe\" />" +
			"<compile output=\"${out}/hello.exe\">" +
			"<fileset><include name=\"/tmp/hello/hello.cs\" /></fileset>" +
			"<arg value=\"-target:exe\" />" +
			"</compile>" +
			"</target>" +
			"</project>";

		/// <summary>
		/// Set by each test that starts a window; it stays null when a test never does.
		/// </summary>
		MainForm main;

		public override void Dispose()
		{
			// The window is disposed before the base class deletes the temp folder.
			if (main != null) main.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Read through reflection on every access, so it always follows the current main.
		/// </summary>
		TreeView Tree { get { return UI.Get<TreeView>(main, "treeView1"); } }

		/// <summary>
		/// Edit and add-action handlers work on the tree's selection. Returning the node lets
		/// callers cast it in the same statement.
		/// </summary>
		TreeNode Select(TreeNode node)
		{
			Tree.SelectedNode = node;
			return node;
		}

		/// <summary>
		/// Reparsing and reserializing means the spacing between elements doesn't count. Element
		/// order, names and attribute values still must match.
		/// </summary>
		static string Normal(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.OuterXml;
		}

		[Fact]
		public void Start_OpensTheGivenProjectElseANewOne()
		{
			main = UI.Start(Write("p.csant", Sample));
			Assert.Equal("hello [project]", Tree.Nodes[0].Text);
			TreeNode target = Tree.Nodes[0].Nodes[0];
			Assert.Same(target, main.pinfo.DefaultTarget);
			Assert.Equal("${out}/hello.exe [delete]", target.Nodes[0].Text);
			// target.Nodes[1] is the compile action, its Nodes[0] the fileset, and that node's
			// Nodes[0] the file.
			Assert.Equal("/tmp/hello/hello.cs", target.Nodes[1].Nodes[0].Nodes[0].Text);
			// The first window is disposed here because the next Start replaces main, which only
			// Dispose would otherwise clean up.
			main.Dispose();

			// With no filename the window starts a fresh unnamed project.
			main = UI.Start();
			Assert.Equal("new project [project]", Tree.Nodes[0].Text);
		}

		[Fact]
		public void SaveLoadSave_KeepsTheFileFormat()
		{
			string path = Write("p.csant", Sample);
			main = UI.Start(path);
			// Saving goes to main.filename, the path it was loaded from, so the same file is
			// overwritten.
			UI.Call(main, "MainMenu_File_SaveProject_Click");
			Assert.Equal(Normal(Sample), Normal(File.ReadAllText(path)));
		}

		[Fact]
		public void SaveProjectAs_WritesTheChosenFile()
		{
			main = UI.Start(Write("p.csant", Sample));
			UI.OnDialog<FileChooseForm>(f => {
				// The name box starts with the current project's file name.
				Assert.Equal("p.csant", UI.Get<TextBox>(f, "Edit_Name").Text);
				UI.Get<TextBox>(f, "Edit_Name").Text = "q.csant";
			});
			UI.Call(main, "MainMenu_File_SaveProjectAs_Click");
			Assert.Equal(Path.Combine(dir, "q.csant"), main.filename);
			Assert.Equal(Normal(Sample), Normal(File.ReadAllText(main.filename)));
		}

		[Fact]
		public void LoadProject_ChoosesACsantFileInTheList()
		{
			Write("p.csant", Sample);
			Write("other.txt", "");
			main = UI.Start();
			// The chooser is expected to list the process's current directory. The old directory
			// is restored in finally so that a failing assertion doesn't leave later tests in a
			// folder that gets deleted.
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(dir);
			try {
				UI.OnDialog<FileChooseForm>(f => {
					ListView list = UI.Get<ListView>(f, "List_Files");
					// other.txt is filtered out by the .csant mask, and "../" comes first.
					Assert.Equal(new[] { "../", "p.csant" }, Texts(list));
					// Activation reads FocusedItem, not the selection.
					list.FocusedItem = list.Items[1];
					UI.Call(f, "List_Files_ItemActivate");
				});
				UI.Call(main, "MainMenu_File_LoadProject_Click");
			} finally {
				Directory.SetCurrentDirectory(cwd);
			}
			Assert.Equal(Path.Combine(dir, "p.csant"), main.filename);
			Assert.Equal("hello [project]", Tree.Nodes[0].Text);
		}

		static string[] Texts(ListView list)
		{
			string[] ret = new string[list.Items.Count];
			for (int i = 0; i < ret.Length; i++) ret[i] = list.Items[i].Text;
			return ret;
		}

		[Fact]
		public void FileChooser_EntersFoldersAndCancelsOnABlankName()
		{
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			Write("sub/a.cs", "");
			FileChooseForm file = new FileChooseForm();
			file.filetypes = new FileChooseForm.filetype[1];
			file.filetypes[0].name = "Source Files";
			file.filetypes[0].mask = new string[] { "*.cs" };
			file.startdir = dir;
			UI.OnDialog<FileChooseForm>(f => {
				ListView list = UI.Get<ListView>(f, "List_Files");
				// Items[1] is taken to be "sub/", so activating it enters the folder. Activating
				// "../" afterwards goes back up.
				list.FocusedItem = list.Items[1];
				UI.Call(f, "List_Files_ItemActivate");
				Assert.Equal(new[] { "../", "a.cs" }, Texts(list));
				list.FocusedItem = list.Items[0];
				UI.Call(f, "List_Files_ItemActivate");
				Assert.Contains("sub/", Texts(list));
			});
			// ShowDialog blocks until the queued callback closes the form. UI.Check then rethrows
			// any assertion that failed inside the callback. Closing without choosing leaves
			// Filename null.
			file.ShowDialog();
			UI.Check();
			Assert.Null(file.Filename);
		}

		[Fact]
		public void NewProject_AsksToSaveChanges()
		{
			main = UI.Start(Write("p.csant", Sample));
			UI.OnDialog<TargetSettingsForm>(f => UI.Get<TextBox>(f, "Edit_TrgName").Text = "test");
			// Adding a target marks the project as changed, which is what makes the later commands
			// ask about saving.
			UI.Call(main, "MainMenu_Project_AddTarget_Click");
			string asked = null;
			// Answering No discards the change; the captured message text is checked afterwards.
			UI.Answer("No", t => asked = t);
			UI.Call(main, "MainMenu_File_NewProject_Click");
			Assert.Equal("Save changes?", asked);
			Assert.Null(main.filename);
			Assert.Equal("new project [project]", Tree.Nodes[0].Text);
		}

		[Fact]
		public void Exit_SavesChangesWhenAnsweredYes()
		{
			string path = Write("p.csant", Sample);
			main = UI.Start(path);
			UI.OnDialog<TargetSettingsForm>(f => UI.Get<TextBox>(f, "Edit_TrgName").Text = "test");
			UI.Call(main, "MainMenu_Project_AddTarget_Click");
			// Yes saves to the existing filename before exiting, with no chooser needed.
			UI.Answer("Yes");
			UI.Call(main, "MainMenu_File_Exit_Click");
			Assert.Contains("<target name=\"test\"", File.ReadAllText(path));
		}

		[Fact]
		public void NewProjectAndExit_KeepTheProjectWhenSaveAsIsCancelled()
		{
			main = UI.Start();
			UI.OnDialog<TargetSettingsForm>(f => UI.Get<TextBox>(f, "Edit_TrgName").Text = "test");
			UI.Call(main, "MainMenu_Project_AddTarget_Click");
			UI.Answer("Yes");
			// The empty callback closes the chooser at once, which cancels the save-as. The
			// new-project command must then keep the unsaved target.
			UI.OnDialog<FileChooseForm>(f => { });
			UI.Call(main, "MainMenu_File_NewProject_Click");
			Assert.Equal("test [target]", main.pinfo.Nodes[0].Text);
			UI.Answer("Yes");
			UI.OnDialog<FileChooseForm>(f => { });
			UI.Call(main, "MainMenu_File_Exit_Click");
			// Cancelling the save also aborts the exit, so the window stays open.
			Assert.True(main.Visible);
		}

		[Fact]
		public void AddTarget_BlankCancelsAndDefaultSetsTheDefault()
		{
			main = UI.Start();
			// A blank target name cancels the add.
			UI.OnDialog<TargetSettingsForm>(f => UI.Get<TextBox>(f, "Edit_TrgName").Text = "");
			UI.Call(main, "MainMenu_Project_AddTarget_Click");
			Assert.Empty(main.pinfo.Nodes);

			UI.OnDialog<TargetSettingsForm>(f => {
				UI.Get<TextBox>(f, "Edit_TrgName").Text = "build";
				UI.Get<CheckBox>(f, "Check_Default").Checked = true;
			});
			UI.Call(main, "MainMenu_Project_AddTarget_Click");
			Assert.Equal("build [target]", main.pinfo.Nodes[0].Text);
			Assert.Same(main.pinfo.Nodes[0], main.pinfo.DefaultTarget);
		}

		[Fact]
		public void AddAction_DeleteAndCompileOnTheSelectedTarget()
		{
			main = UI.Start();
			TargetInfo target = new TargetInfo("build");
			main.pinfo.Nodes.Add(target);
			// The target is built and selected directly so the add-action commands place their
			// actions under it.
			Select(target);
			// A blank file name cancels the delete action.
			UI.OnDialog<DelActionForm>(f => UI.Get<TextBox>(f, "Edit_File").Text = "");
			UI.Call(main, "MainMenu_Project_AddAction_Delete_Click");
			Assert.Empty(target.Nodes);

			UI.OnDialog<DelActionForm>(f => UI.Get<TextBox>(f, "Edit_File").Text = "*.exe");
			UI.Call(main, "MainMenu_Project_AddAction_Delete_Click");
			UI.OnDialog<CompileActionForm>(f => {
				UI.Get<TextBox>(f, "Edit_Output").Text = "a.exe";
				UI.Get<TextBox>(f, "Edit_Arg").Text = "-debug";
				// Button_Add_Click moves Edit_Arg's text into the argument list.
				UI.Call(f, "Button_Add_Click");
			});
			UI.Call(main, "MainMenu_Project_AddAction_Compile_Click");
			Assert.Equal("*.exe [delete]", target.Nodes[0].Text);
			CompileAction compile = (CompileAction)target.Nodes[1];
			Assert.Equal("a.exe [compile]", compile.Text);
			Assert.Equal(new object[] { "-debug" }, compile.CArgs.ToArray());
			Assert.IsType<FileSet>(compile.Nodes[0]);
		}

		[Fact]
		public void EditSelected_ProjectSettingsEditTheProperties()
		{
			main = UI.Start(Write("p.csant", Sample));
			Select(main.pinfo);
			UI.OnDialog<ProjectSettingsForm>(f => {
				UI.Get<TextBox>(f, "Edit_PrjName").Text = "renamed";
				ListBox props = UI.Get<ListBox>(f, "List_Props");
				UI.Get<TextBox>(f, "Edit_PropName").Text = "src";
				UI.Get<TextBox>(f, "Edit_PropVal").Text = "a";
				UI.Call(f, "Button_Add_Click");
				// Properties are listed as "name = value"; the value is then changed through Edit.
				props.SelectedIndex = props.Items.IndexOf("src = a");
				UI.Get<TextBox>(f, "Edit_PropVal").Text = "b";
				UI.Call(f, "Button_Edit_Click");
				// This is the sample's out property as the list shows it; deleting it leaves only
				// src.
				props.SelectedIndex = props.Items.IndexOf("out = \\tmp\\hello");
				UI.Call(f, "Button_Delete_Click");
			});
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			Assert.Equal("renamed [project]", main.pinfo.Text);
			Assert.Single(main.pinfo.Props);
			Assert.Equal("b", main.pinfo.Props["src"]);
			// Renaming the project keeps the default target.
			Assert.Equal("build", main.pinfo.DefaultTarget.Name);
		}

		[Fact]
		public void EditSelected_TargetAndActions()
		{
			main = UI.Start(Write("p.csant", Sample));
			TreeNode target = main.pinfo.Nodes[0];
			Select(target);
			UI.OnDialog<TargetSettingsForm>(f => {
				UI.Get<TextBox>(f, "Edit_TrgName").Text = "all";
				// Unchecking Default on the default target clears pinfo.DefaultTarget.
				UI.Get<CheckBox>(f, "Check_Default").Checked = false;
			});
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			Assert.Equal("all [target]", target.Text);
			Assert.Null(main.pinfo.DefaultTarget);

			DelAction del = (DelAction)Select(target.Nodes[0]);
			UI.OnDialog<DelActionForm>(f => UI.Get<TextBox>(f, "Edit_File").Text = "x.exe");
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			Assert.Equal("x.exe", del.Args["file"]);

			CompileAction compile = (CompileAction)Select(target.Nodes[1]);
			UI.OnDialog<CompileActionForm>(f => {
				UI.Get<TextBox>(f, "Edit_Output").Text = "y.exe";
				// Index 0 is the sample's single "-target:exe" argument.
				UI.Get<ListBox>(f, "List_Args").SelectedIndex = 0;
				UI.Call(f, "Button_Delete_Click");
			});
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			Assert.Equal("y.exe [compile]", compile.Text);
			Assert.Empty(compile.CArgs);

			FileSet files = (FileSet)Select(compile.Nodes[0]);
			UI.OnDialog<FileSetForm>(f => {
				// The sample's only file is removed first, so the new one becomes the fileset's
				// only node. Its path is kept in Tag.
				UI.Get<ListBox>(f, "List_Files").SelectedIndex = 0;
				UI.Call(f, "Button_Delete_Click");
				UI.Get<TextBox>(f, "Edit_File").Text = "/tmp/b.cs";
				UI.Call(f, "Button_Add_Click");
			});
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			Assert.Equal("/tmp/b.cs", files.Nodes[0].Tag);
			Assert.Single(files.Nodes);
		}

		[Fact]
		public void EditSelected_ExistingItemKeepsItsDialogOpenOnABlankField()
		{
			main = UI.Start(Write("p.csant", Sample));
			DelActionForm form = new DelActionForm();
			form.mainform = main;
			form.ainfo = (DelAction)main.pinfo.Nodes[0].Nodes[0];
			// The form is shown modelessly, so no dialog callback is queued; the test closes it
			// directly.
			form.Show();
			UI.Get<TextBox>(form, "Edit_File").Text = "";
			Assert.True(UI.Get<Label>(form, "Err_File").Visible);
			form.Close();
			// While Edit_File is blank the close is refused and the form stays visible.
			Assert.True(form.Visible);
			UI.Get<TextBox>(form, "Edit_File").Text = "z";
			form.Close();
			Assert.False(form.Visible);
		}

		[Fact]
		public void EditSelected_AFileOpensItInTheEditorOnce()
		{
			string src = Write("a.cs", "class A {}");
			main = UI.Start();
			TargetInfo target = new TargetInfo("t");
			main.pinfo.Nodes.Add(target);
			CompileAction compile = new CompileAction(true);
			target.Nodes.Add(compile);
			((FileSet)compile.Nodes[0]).AddFile(src);
			Select(compile.Nodes[0].Nodes[0]);
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			// The second call must not open another editor. Windows is keyed by file path, and the
			// count expects a single entry added for src.
			UI.Call(main, "MainMenu_Project_EditSelected_Click");
			Assert.Equal(2, main.Windows.Count);
			SrcEditorForm editor = (SrcEditorForm)main.Windows[src];
			Assert.Equal("class A {}", new string(((SrcEditorForm.line)editor.buffer[0]).data, 0, 10));
			editor.Dispose();
		}
	}
}
