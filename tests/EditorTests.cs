/*
 * Exercises the source editor and the main window's file, project and window commands. Each test
 * gets a fresh main window and opens editors through File > New File or the Open dialog. Keys are
 * sent by building WM_KEYDOWN and WM_CHAR messages for the editor's toolbar, passing them first to
 * PreProcessMessage and then, through reflection, to Control.WndProc. Results are read from the
 * editor's line buffer, joined with "\n", and from the row:column text of its position menu item.
 * Mouse events are placed from the editor's own font fields, so a drag lands on a given row and
 * column.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PCSharpIDE.Tests
{
	/// <summary>
	/// The source editor's commands, with editor windows opened from the main window.
	/// </summary>
	public class EditorTests : InTempDir
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test starts with its own main window.
		/// </summary>
		readonly MainForm main = UI.Start();
		SrcEditorForm editor;

		public override void Dispose()
		{
			// The values are copied into a new list first, so the loop does not walk main.Windows
			// itself while forms are disposed.
			foreach (Form f in new ArrayList(main.Windows.Values)) f.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// File > New File, then types text: '\n' is Enter.
		/// </summary>
		SrcEditorForm NewFile(string text = "")
		{
			UI.Call(main, "MainMenu_File_NewFile_Click");
			// The main window is itself in Windows. After the first New File, Count is 2 and the
			// key is "untitled1"; after the second, Count is 3 and the key is "untitled2".
			editor = (SrcEditorForm)main.Windows["untitled" + (main.Windows.Count - 1)];
			Type(text);
			return editor;
		}

		void Type(string text)
		{
			// '\n' is sent as a key-down of Enter. Every other character is sent as WM_CHAR
			// carrying its character code.
			foreach (char c in text)
				if (c == '\n') Key(Keys.Enter);
				else Send(0x102, c); // WM_CHAR
		}

		void Key(Keys key)
		{
			Send(0x100, (int)key); // WM_KEYDOWN
		}

		/// <summary>
		/// Delivers a key message as Mono's message loop does to the focused control: the
		/// toolbar, which keeps the focus once it has been clicked.
		/// </summary>
		void Send(int msg, int key)
		{
			ToolBar bar = UI.Get<ToolBar>(editor, "toolBar1");
			// The toolbar's handle is the target, and wParam carries the key code or the
			// character.
			Message m = Message.Create(bar.Handle, msg, (IntPtr)key, IntPtr.Zero);
			// PreProcessMessage gets the first chance. If it does not handle the message,
			// Control's protected WndProc is invoked through reflection, since it cannot be called
			// from outside.
			if (!bar.PreProcessMessage(ref m))
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { m });
		}

		string Text()
		{
			ArrayList lines = new ArrayList();
			// Each line keeps len used characters in data, and only those go into the text.
			foreach (SrcEditorForm.line l in editor.buffer)
				lines.Add(new string(l.data, 0, l.len));
			return string.Join("\n", (string[])lines.ToArray(typeof(string)));
		}

		string Caret { get { return UI.Get<MenuItem>(editor, "Menu_Position").Text; } }

		/// <summary>
		/// Mouse down at one place and up at another: (row, column) from the editor's font.
		/// </summary>
		void Drag(int r1, int c1, int r2, int c2)
		{
			UI.Call(editor, "SrcEditorForm_MouseDown", At(r1, c1));
			UI.Call(editor, "SrcEditorForm_MouseUp", At(r2, c2));
		}

		MouseEventArgs At(int r, int c)
		{
			// x is s + c·w and y is r·fontHeight + 1. For example, with fontHeight 16, row 2 gives
			// y 33, one pixel inside that row.
			float w = UI.Get<float>(editor, "w"), s = UI.Get<float>(editor, "s");
			int h = UI.Get<int>(editor, "fontHeight");
			return new MouseEventArgs(MouseButtons.Left, 1, (int)(s + c * w), r * h + 1, 0);
		}

		[Fact]
		public void NewFile_OpensUntitledEditors()
		{
			NewFile();
			NewFile();
			// Both editors stay open: the first under "untitled1", the second under "untitled2".
			Assert.Equal("untitled2", editor.filename);
			Assert.True(main.Windows.ContainsKey("untitled1"));
		}

		[Fact]
		public void OpenFile_LoadsTheChosenFileOnce()
		{
			string path = Write("a.cs", "class A\n{\n}");
			UI.OnDialog<FileChooseForm>(f => {
				UI.Get<ComboBox>(f, "Combo_Type").SelectedIndex = 0;
				// The full path is given in the name box, so the dialog's folder does not matter.
				UI.Get<TextBox>(f, "Edit_Name").Text = path;
			});
			UI.Call(main, "MainMenu_File_OpenFile_Click");
			editor = (SrcEditorForm)main.Windows[path];
			Assert.Equal("class A\n{\n}", Text());
			// Opening the same path a second time must not add a window. Windows stays at the main
			// window plus one editor.
			UI.OnDialog<FileChooseForm>(f => UI.Get<TextBox>(f, "Edit_Name").Text = path);
			UI.Call(main, "MainMenu_File_OpenFile_Click");
			Assert.Equal(2, main.Windows.Count);
		}

		[Fact]
		public void OpenSelected_OpensAFileUnderAFileSetOnly()
		{
			string path = Write("a.cs", "class A {}");
			TargetInfo target = new TargetInfo("t");
			main.pinfo.Nodes.Add(target);
			CompileAction compile = new CompileAction(true);
			target.Nodes.Add(compile);
			((FileSet)compile.Nodes[0]).AddFile(path);
			TreeView tree = UI.Get<TreeView>(main, "treeView1");
			tree.SelectedNode = target;
			// With the target selected, nothing opens; only a file node under a file set does.
			UI.Call(main, "MainMenu_File_OpenSelected_Click");
			Assert.Single(main.Windows);
			tree.SelectedNode = compile.Nodes[0].Nodes[0];
			UI.Call(main, "MainMenu_File_OpenSelected_Click");
			editor = (SrcEditorForm)main.Windows[path];
			Assert.Equal("class A {}", Text());
		}

		[Fact]
		public void TreeContextMenu_AddsATargetAndDeletesTheSelectedNode()
		{
			ContextMenu menu = UI.Get<TreeView>(main, "treeView1").ContextMenu;
			UI.OnDialog<TargetSettingsForm>(f => UI.Get<TextBox>(f, "Edit_TrgName").Text = "t");
			// The first context item adds a target named from the settings dialog, shown as "t
			// [target]".
			menu.MenuItems[0].PerformClick();
			UI.Check();
			Assert.Equal("t [target]", main.pinfo.Nodes[0].Text);
			UI.Get<TreeView>(main, "treeView1").SelectedNode = main.pinfo;
			// The second item with the project root selected must leave its one target in place,
			// while Delete Selected does remove a selected target.
			menu.MenuItems[1].PerformClick();
			Assert.Single(main.pinfo.Nodes);
			UI.Get<TreeView>(main, "treeView1").SelectedNode = main.pinfo.Nodes[0];
			Assert.True(UI.Get<MenuItem>(main, "MainMenu_Project_DeleteSelected").Enabled);
			UI.Call(main, "MainMenu_Project_DeleteSelected_Click");
			Assert.Empty(main.pinfo.Nodes);
		}

		[Fact]
		public void WindowsMenu_ListsTheWindowsAndBringsOneUp()
		{
			NewFile();
			Menu.MenuItemCollection items = UI.Get<MenuItem>(editor, "MainMenu_Windows").MenuItems;
			// Two entries, the project window and the new editor, and both windows' menus list the
			// same two.
			Assert.Equal(2, items.Count);
			Assert.Equal(2, main.MainMenu_Windows.MenuItems.Count);
			// Hiding main and then clicking "Project" in the editor's Windows menu must make it
			// visible again.
			main.Hide();
			foreach (MenuItem item in items)
				if (item.Text == "Project") item.PerformClick();
			Assert.True(main.Visible);
		}

		[Fact]
		public void Editing_TypeEnterBackspaceDeleteTabHomeEnd()
		{
			NewFile("class A {\nint x;");
			Assert.Equal("class A {\nint x;", Text());
			// Caret reads row:column, both starting at 1. After typing "int x;" on row 2, it is
			// 2:7.
			Assert.Equal("2:7", Caret);
			// Home then Backspace joins row 2 onto row 1. Delete then removes the "i", and Tab
			// puts four spaces in its place.
			Key(Keys.Home);
			Key(Keys.Back);
			Assert.Equal("class A {int x;", Text());
			Key(Keys.Delete);
			Key(Keys.Tab);
			Assert.Equal("class A {    nt x;", Text());
			// The toolbar's second button must put the caret at 1:1.
			UI.Call(editor, "toolBar1_ButtonClick", new ToolBarButtonClickEventArgs(UI.Get<ToolBarButton>(editor, "toolBarButton2")));
			Assert.Equal("1:1", Caret);
			Key(Keys.End);
			// The line has 18 characters, so End leaves the caret at column 19, just past the last
			// one.
			Assert.Equal("1:19", Caret);
			Type(";");
			Assert.Equal("class A {    nt x;;", Text());
		}

		[Fact]
		public void Options_OverwriteAndCaretModeArrows()
		{
			NewFile("abc\ndef");
			// With this first toggle the arrows move the caret: Up then Left takes it from 2:4 to
			// 1:3.
			UI.Call(editor, "Menu_Navigation_Click");
			Key(Keys.Up);
			Key(Keys.Left);
			Assert.Equal("1:3", Caret);
			UI.Call(editor, "Menu_Insert_Click");
			Assert.False(UI.Get<MenuItem>(editor, "Menu_Insert").Checked);
			// With insert off, "X" overwrites "c" and "Y" runs past the line end, giving "abXY".
			Type("XY");
			Key(Keys.Right);
			Key(Keys.Right);
			Key(Keys.Down);
			Assert.Equal("abXY\ndef", Text());
			Assert.Equal("2:2", Caret);

			// After this second toggle Navigation is checked again. Right then moves startC to 5
			// and leaves the caret at 2:2.
			UI.Call(editor, "Menu_Navigation_Click");
			Assert.True(UI.Get<MenuItem>(editor, "Menu_Navigation").Checked);
			Key(Keys.Right);
			Assert.Equal(5, UI.Get<int>(editor, "startC"));
			Assert.Equal("2:2", Caret);
		}

		[Fact]
		public void SyntaxColours_KeywordsCommentsAndNumbers()
		{
			// Five colour runs: "int" in blue, " x = " in black, "5" in dark blue, "; " in black
			// and the comment in gray.
			SrcEditorForm.line l = new SrcEditorForm.line("int x = 5; // note");
			Assert.Equal(new object[] { Color.Blue, Color.Black, Color.DarkBlue, Color.Black, Color.Gray },
				l.reg_color.ToArray());
		}

		[Fact]
		public void MouseSelection_AcrossLinesIsCutWholeAndPastedBack()
		{
			NewFile("one\ntwo\nthree");
			// Selects from row 0 column 1 to row 2 column 2, which is "ne\ntwo\nth". Cutting it
			// leaves "o" + "ree".
			Drag(0, 1, 2, 2);
			MouseEventArgs right = At(1, 0);
			// A move and then a right-click at row 1, inside the selection, after which Cut must
			// be enabled.
			UI.Call(editor, "SrcEditorForm_MouseMove", new MouseEventArgs(MouseButtons.None, 0, right.X, right.Y, 0));
			UI.Call(editor, "SrcEditorForm_MouseDown", new MouseEventArgs(MouseButtons.Right, 1, right.X, right.Y, 0));
			UI.Call(editor, "contextMenu1_Popup");
			Assert.True(UI.Get<MenuItem>(editor, "Context_Cut").Enabled);
			UI.Call(editor, "Context_Cut_Click");
			Assert.Equal("oree", Text());
			// A zero-length drag at column 4 puts the caret at the end of "oree", so the paste
			// appends "ne\ntwo\nth".
			Drag(0, 4, 0, 4);
			UI.Call(editor, "Context_Paste_Click");
			Assert.Equal("oreene\ntwo\nth", Text());
		}

		[Fact]
		public void TypingAndEnter_ReplaceTheMouseSelection()
		{
			NewFile("hello world");
			// Columns 6 to 11 select "world", and typing "XY" replaces it.
			Drag(0, 6, 0, 11);
			Type("XY");
			Assert.Equal("hello XY", Text());
			// Columns 1 to 3 select "el" of "hello XY". Enter replaces them with a line break and
			// puts the caret at 2:1.
			Drag(0, 1, 0, 3);
			Key(Keys.Enter);
			Assert.Equal("h\nlo XY", Text());
			Assert.Equal("2:1", Caret);
		}

		[Fact]
		public void Paste_IsEnabledOnlyWhileTheClipboardHoldsText()
		{
			NewFile("word");
			Clipboard.Clear();
			// Application.DoEvents runs pending messages before the popup handler checks the
			// clipboard.
			Application.DoEvents();
			UI.Call(editor, "contextMenu1_Popup");
			Assert.False(UI.Get<MenuItem>(editor, "Context_Paste").Enabled);
			Drag(0, 0, 0, 4);
			UI.Call(editor, "Context_Copy_Click");
			Application.DoEvents();
			UI.Call(editor, "contextMenu1_Popup");
			Assert.True(UI.Get<MenuItem>(editor, "Context_Paste").Enabled);
			// "word" is still selected, so pasting replaces it rather than adding a second copy.
			UI.Call(editor, "Context_Paste_Click");
			Assert.Equal("word", Text());
		}

		[Fact]
		public void SaveAndSaveAs_WriteTheFile()
		{
			string path = Path.Combine(dir, "b.cs");
			NewFile("x");
			// An untitled editor asks for a name on Save. The file is written with a trailing
			// newline, and the editor is then keyed by its new path.
			UI.OnDialog<FileChooseForm>(f => UI.Get<TextBox>(f, "Edit_Name").Text = path);
			UI.Call(editor, "Menu_Save_Click");
			Assert.Equal("x\n", File.ReadAllText(path));
			Assert.Same(editor, main.Windows[path]);
			Type("y");
			UI.Call(editor, "Menu_Save_Click");
			// "y" goes in at the caret after "x", giving "xy\n" on the second save.
			Assert.Equal("xy\n", File.ReadAllText(path));
		}

		[Fact]
		public void Close_AsksToSaveAChangedFile()
		{
			string path = Write("c.cs", "c");
			UI.OnDialog<FileChooseForm>(f => UI.Get<TextBox>(f, "Edit_Name").Text = path);
			UI.Call(main, "MainMenu_File_OpenFile_Click");
			editor = (SrcEditorForm)main.Windows[path];
			Type("z");
			string asked = null;
			// Cancel on "Save changes?" keeps the editor open and still keyed by its path.
			UI.Answer("Cancel", t => asked = t);
			UI.Call(editor, "Menu_Close_Click");
			Assert.Equal("Save changes?", asked);
			Assert.True(editor.Visible);
			Assert.Same(editor, main.Windows[path]);
			// Yes saves the text, with "z" typed before "c", and closes the editor, removing its
			// key.
			UI.Answer("Yes");
			UI.Call(editor, "Menu_Close_Click");
			Assert.Equal("zc\n", File.ReadAllText(path));
			Assert.False(main.Windows.ContainsKey(path));
		}

		[Fact]
		public void Close_KeepsTheEditorWhenSavingFails()
		{
			// The folder "none" does not exist, so the save fails and its message names the path.
			string path = Path.Combine(dir, "none", "d.cs");
			NewFile("d");
			string told = null;
			UI.OnDialog<FileChooseForm>(f => UI.Get<TextBox>(f, "Edit_Name").Text = path);
			UI.Answer("OK", t => told = t);
			UI.Call(editor, "Menu_Save_Click");
			Assert.Contains("none", told);
			// Saving on close fails again, so the editor must stay open, keyed by the path given
			// at the first save.
			UI.Answer("Yes", t => UI.Answer("OK"));
			UI.Call(editor, "Menu_Close_Click");
			Assert.True(editor.Visible);
			Assert.Same(editor, main.Windows[path]);
		}

		[Fact]
		public void Reformat_IndentsIfElseAndBlocks()
		{
			NewFile("class A\n{\nvoid M()\n{\nif (x)\na();\nelse\nb();\n}\n}");
			UI.Call(editor, "Menu_Reformat_Click");
			// Each enclosing brace level and each if or else body adds one space of indent.
			Assert.Equal("class A\n{\n void M()\n {\n  if (x)\n   a();\n  else\n   b();\n }\n}", Text());
		}

		[Fact]
		public void Outline_ListsNamespacesClassesAndMethodsAndJumps()
		{
			NewFile("namespace N\n{\npublic class A\n{\npublic static void M(int x)\n{\n}\n}\n}");
			UI.OnDialog<OutlineForm>(f => {
				ListView list = UI.Get<ListView>(f, "List_Outline");
				Assert.Equal(new[] { "namespace N", "public class A", "public static void M(int x)" },
					new[] { list.Items[0].Text, list.Items[1].Text, list.Items[2].Text });
				// Each LVI's tag is the declaration's 0-based line: namespace 0, class 2, method
				// 4.
				Assert.Equal(new[] { 0, 2, 4 }, new[] { ((LVI)list.Items[0]).tag, ((LVI)list.Items[1]).tag, ((LVI)list.Items[2]).tag });
				list.FocusedItem = list.Items[2];
				UI.Call(f, "List_Outline_ItemActivate");
			});
			UI.Call(editor, "Menu_Outline_Click");
			Assert.Equal("5:1", Caret);
		}
	}
}
