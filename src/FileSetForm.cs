/*
 * Edits the files of a file set. Load copies the set's files into the list, Closing writes the
 * list back as the set's child nodes. The caller sets fileset and mainform first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PCSharpIDE
{
	public class FileSetForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set being edited. Closing replaces all of its child nodes.
		/// </summary>
		public FileSet fileset;
		public MainForm mainform;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Edit_File;
		private System.Windows.Forms.Button Button_Add;
		private System.Windows.Forms.Button Button_Delete;
		private System.Windows.Forms.ListBox List_Files;

		public FileSetForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label1 = new System.Windows.Forms.Label();
			this.Edit_File = new System.Windows.Forms.TextBox();
			this.Button_Add = new System.Windows.Forms.Button();
			this.Button_Delete = new System.Windows.Forms.Button();
			this.List_Files = new System.Windows.Forms.ListBox();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Size = new System.Drawing.Size(200, 15);
			this.label1.Text = "File:";
			// 
			// Edit_File
			// 
			this.Edit_File.Location = new System.Drawing.Point(5, 20);
			this.Edit_File.Size = new System.Drawing.Size(220, 20);
			// 
			// Button_Add
			// 
			this.Button_Add.Location = new System.Drawing.Point(15, 45);
			this.Button_Add.Size = new System.Drawing.Size(60, 23);
			this.Button_Add.Text = "Add";
			this.Button_Add.Click += new System.EventHandler(this.Button_Add_Click);
			// 
			// Button_Delete
			// 
			this.Button_Delete.Location = new System.Drawing.Point(85, 45);
			this.Button_Delete.Size = new System.Drawing.Size(60, 23);
			this.Button_Delete.Text = "Delete";
			this.Button_Delete.Click += new System.EventHandler(this.Button_Delete_Click);
			// 
			// List_Files
			// 
			this.List_Files.Location = new System.Drawing.Point(5, 70);
			this.List_Files.Size = new System.Drawing.Size(220, 132);
			// 
			// FileSetForm
			// 
			this.Controls.Add(this.List_Files);
			this.Controls.Add(this.Button_Delete);
			this.Controls.Add(this.Button_Add);
			this.Controls.Add(this.Edit_File);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Text = "File Set";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FileSetForm_Closing);
			this.Load += new EventHandler(this.FileSetForm_Load);
		}

		/// <summary>
		/// Lists each file's Tag, which is the path that AddFile stored.
		/// </summary>
		private void FileSetForm_Load(object sender, EventArgs e)
		{
			foreach (TreeNode file in fileset.Nodes)
				List_Files.Items.Add(file.Tag);
		}

		/// <summary>
		/// Clearing first and re-adding from the list rebuilds the set on every close. Removed
		/// entries disappear, and each path gets a fresh node whose Text and Tag are both the path.
		/// </summary>
		private void FileSetForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			fileset.Nodes.Clear();
			foreach (string s in List_Files.Items)
				fileset.AddFile(s);
		}

		/// <summary>
		/// Items.Add accepts duplicates, so one path can appear twice in the set.
		/// </summary>
		private void Button_Add_Click(object sender, System.EventArgs e)
		{
			// A blank name is ignored.
			if (Edit_File.Text != "")
				List_Files.Items.Add(Edit_File.Text);
		}

		private void Button_Delete_Click(object sender, System.EventArgs e)
		{
			// Nothing is removed when no row is selected.
			if (List_Files.SelectedIndex != -1)
				List_Files.Items.RemoveAt(List_Files.SelectedIndex);
		}
	}
}
