/*
 * Edits the files that a delete action removes. Load copies Args["file"] into the text box,
 * Closing writes it back and updates the node's text. The caller sets ainfo and mainform first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PCSharpIDE
{
	public class DelActionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Action being edited; Closing writes the text box into Args["file"].
		/// </summary>
		public DelAction ainfo;
		public MainForm mainform;

		// set for a new action: a blank text box then cancels it
		public bool IsNew;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Edit_File;
		private System.Windows.Forms.Label Label_New;
		private System.Windows.Forms.Label Err_File;

		public DelActionForm()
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
			this.Label_New = new System.Windows.Forms.Label();
			this.Err_File = new System.Windows.Forms.Label();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Size = new System.Drawing.Size(200, 15);
			this.label1.Text = "File(s) to delete:";
			// 
			// Edit_File
			// 
			this.Edit_File.Location = new System.Drawing.Point(5, 20);
			this.Edit_File.Size = new System.Drawing.Size(220, 20);
			this.Edit_File.TextChanged += new System.EventHandler(this.Edit_File_TextChanged);
			// 
			// Label_New
			// 
			this.Label_New.Location = new System.Drawing.Point(5, 40);
			this.Label_New.Size = new System.Drawing.Size(220, 20);
			this.Label_New.Text = "(Leave blank and hit ok to cancel)";
			this.Label_New.Visible = false;
			// 
			// Err_File
			// 
			this.Err_File.ForeColor = System.Drawing.Color.Red;
			this.Err_File.Location = new System.Drawing.Point(230, 23);
			this.Err_File.Size = new System.Drawing.Size(10, 15);
			this.Err_File.Text = "!";
			this.Err_File.Visible = false;
			// 
			// DelActionForm
			// 
			this.Controls.Add(this.Err_File);
			this.Controls.Add(this.Label_New);
			this.Controls.Add(this.Edit_File);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Text = "Delete Action";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DelActionForm_Closing);
			this.Load += new EventHandler(this.DelActionForm_Load);
		}

		private void DelActionForm_Load(object sender, EventArgs e)
		{
			Edit_File.Text = (string)ainfo.Args["file"];
			Label_New.Visible = IsNew;
		}

		private void DelActionForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// An existing action must keep its files, so the dialog stays open.
			if (Edit_File.Text == "" && !IsNew)
			{
				e.Cancel = true;
				return;
			}
			ainfo.Args["file"] = Edit_File.Text;
			ainfo.UpdateText();
		}

		private void Edit_File_TextChanged(object sender, System.EventArgs e)
		{
			// Shows the red "!" while an existing action's field is empty.
			Err_File.Visible = !IsNew && Edit_File.Text == "";
		}
	}
}
