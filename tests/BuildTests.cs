/*
 * Runs the IDE's Build and Run commands end to end in a temporary folder. Start writes the C#
 * sources and a project file there, then opens the main window on that project. Each test calls a
 * menu handler by name and checks the text of the output box, the selected tab and the files left
 * on disk. The Run test waits for the file that the compiled program writes.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PCSharpIDE.Tests
{
	/// <summary>
	/// Build and Run, through the device shell and build tool stand-ins found on PATH.
	/// </summary>
	public class BuildTests : InTempDir
	{
		MainForm main;

		/// <summary>
		/// main is still null if a test fails before Start or never calls it, hence the check.
		/// </summary>
		public override void Dispose()
		{
			if (main != null) main.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Starts the IDE on a project whose default target (if any) deletes and compiles hello.exe
		/// from the given sources; the program writes "ran" to ran.txt.
		/// </summary>
		void Start(string defaultTarget, params string[] sources)
		{
			// a.cs writes to B.File, so any test that compiles must pass a source that defines
			// class B.
			Write("a.cs",
				"class A { static void Main() { System.IO.File.WriteAllText(B.File, \"ran\"); } }");
			string includes = "";
			for (int i = 0; i < sources.Length; i++) {
				Write("b" + i + ".cs", sources[i]);
				// Sources become b0.cs, b1.cs and so on. Each gets an include through ${out},
				// which the project sets to the test folder.
				includes += "<include name=\"${out}/b" + i + ".cs\" />";
			}
			// The build target deletes every .exe in the folder, then compiles a.cs and the bN
			// sources into hello.exe with -target:exe. The default attribute names the target; one
			// test leaves it empty.
			main = UI.Start(Write("p.csant",
				"<project name=\"hello\" default=\"" + defaultTarget + "\">" +
				"<property name=\"out\" value=\"" + dir + "\" />" +
				"<target name=\"build\">" +
				"<delete file=\"${out}/*.exe\" />" +
				"<compile output=\"${out}/hello.exe\">" +
				"<fileset><include name=\"${out}/a.cs\" />" + includes + "</fileset>" +
				"<arg value=\"-target:exe\" />" +
				"</compile></target></project>"));
		}

		string Output { get { return UI.Get<TextBox>(main, "textBox1").Text; } }

		/// <summary>
		/// Filled in with string.Replace rather than string.Format, because the class's own braces
		/// would make Format throw.
		/// </summary>
		const string B = "class B { public const string File = \"{0}/ran.txt\"; }";

		[Fact]
		public void Build_RunsTheBuildToolAndShowsItsOutput()
		{
			Start("build", B.Replace("{0}", dir));
			// old.exe must be gone afterwards, which shows the delete action ran before the
			// compile.
			Write("old.exe", "");
			UI.Call(main, "MainMenu_Project_Build_Click");
			Assert.Equal(1, UI.Get<TabControl>(main, "tabControl1").SelectedIndex);
			Assert.StartsWith("Build started...", Output);
			// The output must show the compiler's command line, with -out taken from the compile
			// action and the extra arg after it.
			Assert.Contains("mcs -out:" + dir + "/hello.exe -target:exe", Output);
			Assert.EndsWith("Build finished", Output);
			Assert.True(File.Exists(Path.Combine(dir, "hello.exe")));
			Assert.False(File.Exists(Path.Combine(dir, "old.exe")));
		}

		[Fact]
		public void Build_ShowsTheCompilersErrors()
		{
			Start("build", "class B { int }");
			UI.Call(main, "MainMenu_Project_Build_Click");
			// (1,15) points at the closing brace of "class B { int }": row 1, column 15, just
			// after "int ".
			Assert.Contains("b0.cs(1,15): error", Output);
			Assert.Contains("csant: compile failed", Output);
			Assert.False(File.Exists(Path.Combine(dir, "hello.exe")));
		}

		[Fact]
		public void Build_WithoutADefaultTargetShowsTheBuildToolsComplaint()
		{
			// An empty default attribute leaves the build tool nothing to run, but the IDE still
			// reports that the build finished.
			Start("");
			UI.Call(main, "MainMenu_Project_Build_Click");
			Assert.Contains("no default target", Output);
			Assert.EndsWith("Build finished", Output);
		}

		[Fact]
		public void Run_StartsTheSelectedCompileActionsOutput()
		{
			Start("build", B.Replace("{0}", dir));
			UI.Call(main, "MainMenu_Project_Build_Click");
			// Nodes[0] is the build target. Its Nodes[1] is the compile action, which comes after
			// the delete action at Nodes[0].
			UI.Get<TreeView>(main, "treeView1").SelectedNode = main.pinfo.Nodes[0].Nodes[1];
			UI.Call(main, "MainMenu_Project_Run_Click");
			string ran = Path.Combine(dir, "ran.txt");
			// Polls up to 100 times at 100 ms, about 10 s in all, for the program to write
			// ran.txt.
			for (int i = 0; i < 100 && !File.Exists(ran); i++) Thread.Sleep(100);
			Assert.True(File.Exists(ran));
		}

		[Fact]
		public void Run_WithoutACompileActionSaysSo()
		{
			// A main window with no project, so no compile action can be selected.
			main = UI.Start();
			string said = null;
			UI.Answer("OK", t => said = t);
			UI.Call(main, "MainMenu_Project_Run_Click");
			Assert.Equal("Can't determine executable file name", said);
		}
	}
}
