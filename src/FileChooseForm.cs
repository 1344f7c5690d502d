/*
 * Chooses a file to open or a name to save under. It shows a folder (startdir, else the current
 * one) with its subfolders and the files that match the chosen file type's masks. Activating a
 * folder enters it, ".." goes up; activating a file chooses it and closes. Closing with a name in
 * the name box sets Filename to folder + name; a blank name leaves Filename null (cancel).
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PCSharpIDE
{
	public class FileChooseForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// One entry of the type combo. name is the text shown, and each mask is a
		/// Directory.GetFiles pattern.
		/// </summary>
		public struct filetype
		{
			public string name;
			public string[] mask;
		}

		public enum FileChooseMode { fcmOpen, fcmSaveAs }

		/// <summary>
		/// Load fills the combo from this array and selects index 0, so it must be non-null and
		/// hold at least one entry.
		/// </summary>
		public filetype[] filetypes;
		public FileChooseMode Mode;
		public string startdir;
		public string startfile;
		/// <summary>
		/// The chosen file, or null when cancelled.
		/// </summary>
		public string Filename = null;

		/// <summary>
		/// Folder being listed. ItemActivate moves it, and Closing joins the name box to it.
		/// </summary>
		private string dir;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label Label_Dir;
		private System.Windows.Forms.ListView List_Files;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ComboBox Combo_Type;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Edit_Name;

		public FileChooseForm()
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
			this.Label_Dir = new System.Windows.Forms.Label();
			this.List_Files = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.Combo_Type = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.Edit_Name = new System.Windows.Forms.TextBox();
			// 
			// Label_Dir
			// 
			this.Label_Dir.Location = new System.Drawing.Point(5, 5);
			this.Label_Dir.Size = new System.Drawing.Size(230, 15);
			// 
			// List_Files
			// 
			this.List_Files.Columns.Add(this.columnHeader1);
			this.List_Files.Location = new System.Drawing.Point(5, 20);
			this.List_Files.Size = new System.Drawing.Size(230, 160);
			this.List_Files.View = System.Windows.Forms.View.Details;
			this.List_Files.ItemActivate += new System.EventHandler(this.List_Files_ItemActivate);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 200;
			// 
			// Combo_Type
			// 
			this.Combo_Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Combo_Type.Location = new System.Drawing.Point(5, 185);
			this.Combo_Type.Size = new System.Drawing.Size(230, 21);
			this.Combo_Type.SelectedIndexChanged += new System.EventHandler(this.Combo_Type_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 212);
			this.label1.Size = new System.Drawing.Size(40, 15);
			this.label1.Text = "Name:";
			// 
			// Edit_Name
			// 
			this.Edit_Name.Location = new System.Drawing.Point(45, 210);
			this.Edit_Name.Size = new System.Drawing.Size(190, 20);
			// 
			// FileChooseForm
			// 
			this.Controls.Add(this.Edit_Name);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.Combo_Type);
			this.Controls.Add(this.List_Files);
			this.Controls.Add(this.Label_Dir);
			this.Menu = this.mainMenu1;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FileChooseForm_Closing);
			this.Load += new System.EventHandler(this.FileChooseForm_Load);
		}

		/// <summary>
		/// Path.GetDirectoryName returns null for a root such as "/". ItemActivate relies on that
		/// to stop going up.
		/// </summary>
		public static string DirFromPath(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public static string NameFromPath(string path)
		{
			return Path.GetFileName(path);
		}

		private void FileChooseForm_Load(object sender, EventArgs e)
		{
			this.Text = (Mode == FileChooseMode.fcmOpen) ? "Open" : "Save As";
			dir = (startdir != null && startdir != "") ? startdir : Directory.GetCurrentDirectory();
			Edit_Name.Text = (startfile != null) ? startfile : "";
			foreach (filetype t in filetypes)
				Combo_Type.Items.Add(t.name);
			// Moving the index from -1 to 0 raises SelectedIndexChanged, whose handler calls
			// FillList. That is how the first listing is made.
			Combo_Type.SelectedIndex = 0;
		}

		/// <summary>
		/// Lists ".." and the subfolders of dir, then its files that match the chosen masks.
		/// </summary>
		private void FillList()
		{
			Label_Dir.Text = dir;
			List_Files.BeginUpdate();
			List_Files.Items.Clear();
			// Folder entries end with the separator, which is how ItemActivate tells them from
			// files.
			List_Files.Items.Add(new ListViewItem(".." + Path.DirectorySeparatorChar));
			foreach (string d in Directory.GetDirectories(dir))
				List_Files.Items.Add(new ListViewItem(NameFromPath(d) + Path.DirectorySeparatorChar));
			// Files are added mask by mask in array order. Each mask runs its own search.
			foreach (string mask in filetypes[Combo_Type.SelectedIndex].mask)
				foreach (string f in Directory.GetFiles(dir, mask))
					List_Files.Items.Add(new ListViewItem(NameFromPath(f)));
			List_Files.EndUpdate();
		}

		private void Combo_Type_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FillList();
		}

		private void List_Files_ItemActivate(object sender, System.EventArgs e)
		{
			string name = List_Files.FocusedItem.Text;
			// A name without the trailing separator is a file. It goes into the name box, and
			// Close runs the Closing handler, which builds Filename.
			if (name[name.Length - 1] != Path.DirectorySeparatorChar)
			{
				Edit_Name.Text = name;
				this.Close();
				return;
			}
			// Drops the trailing separator, e.g. "src/" becomes "src".
			name = name.Substring(0, name.Length - 1);
			string parent = DirFromPath(dir);
			// With dir "/home/u", entry "src" gives "/home/u/src" and ".." gives "/home". At "/"
			// the parent is null, so ".." leaves dir as it is.
			if (name != "..")
				dir = Path.Combine(dir, name);
			else if (parent != null)
				dir = parent;
			FillList();
		}

		private void FileChooseForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// If the name is rooted, Path.Combine returns it unchanged, so a full path typed into
			// the box is taken as is.
			if (Edit_Name.Text != "")
				Filename = Path.Combine(dir, Edit_Name.Text);
		}
	}
}
