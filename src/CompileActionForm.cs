/*
 * Edits a compile action: its output file and its extra compiler args. Load copies
 * Args["output"] and CArgs into the controls, Closing writes them back and updates the node's
 * text. The caller sets ainfo and mainform first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PCSharpIDE
{
	public class CompileActionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Action being edited; Closing writes the controls into it.
		/// </summary>
		public CompileAction ainfo;
		public MainForm mainform;

		// set for a new action: a blank output then cancels it
		public bool IsNew;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Edit_Output;
		private System.Windows.Forms.Label Label_New;
		private System.Windows.Forms.Label Err_Output;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox Edit_Arg;
		private System.Windows.Forms.Button Button_Add;
		private System.Windows.Forms.Button Button_Delete;
		private System.Windows.Forms.ListBox List_Args;

		public CompileActionForm()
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
			this.Edit_Output = new System.Windows.Forms.TextBox();
			this.Label_New = new System.Windows.Forms.Label();
			this.Err_Output = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.Edit_Arg = new System.Windows.Forms.TextBox();
			this.Button_Add = new System.Windows.Forms.Button();
			this.Button_Delete = new System.Windows.Forms.Button();
			this.List_Args = new System.Windows.Forms.ListBox();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Size = new System.Drawing.Size(200, 15);
			this.label1.Text = "Output file:";
			// 
			// Edit_Output
			// 
			this.Edit_Output.Location = new System.Drawing.Point(5, 20);
			this.Edit_Output.Size = new System.Drawing.Size(220, 20);
			this.Edit_Output.TextChanged += new System.EventHandler(this.Edit_Output_TextChanged);
			// 
			// Label_New
			// 
			this.Label_New.Location = new System.Drawing.Point(5, 40);
			this.Label_New.Size = new System.Drawing.Size(220, 20);
			this.Label_New.Text = "(Leave blank and hit ok to cancel)";
			this.Label_New.Visible = false;
			// 
			// Err_Output
			// 
			this.Err_Output.ForeColor = System.Drawing.Color.Red;
			this.Err_Output.Location = new System.Drawing.Point(230, 23);
			this.Err_Output.Size = new System.Drawing.Size(10, 15);
			this.Err_Output.Text = "!";
			this.Err_Output.Visible = false;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(5, 65);
			this.label2.Size = new System.Drawing.Size(200, 15);
			this.label2.Text = "Extra compiler args:";
			// 
			// Edit_Arg
			// 
			this.Edit_Arg.Location = new System.Drawing.Point(5, 80);
			this.Edit_Arg.Size = new System.Drawing.Size(220, 20);
			// 
			// Button_Add
			// 
			this.Button_Add.Location = new System.Drawing.Point(15, 105);
			this.Button_Add.Size = new System.Drawing.Size(60, 23);
			this.Button_Add.Text = "Add";
			this.Button_Add.Click += new System.EventHandler(this.Button_Add_Click);
			// 
			// Button_Delete
			// 
			this.Button_Delete.Location = new System.Drawing.Point(85, 105);
			this.Button_Delete.Size = new System.Drawing.Size(60, 23);
			this.Button_Delete.Text = "Delete";
			this.Button_Delete.Click += new System.EventHandler(this.Button_Delete_Click);
			// 
			// List_Args
			// 
			this.List_Args.Location = new System.Drawing.Point(5, 130);
			this.List_Args.Size = new System.Drawing.Size(220, 67);
			// 
			// CompileActionForm
			// 
			this.Controls.Add(this.List_Args);
			this.Controls.Add(this.Button_Delete);
			this.Controls.Add(this.Button_Add);
			this.Controls.Add(this.Edit_Arg);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.Err_Output);
			this.Controls.Add(this.Label_New);
			this.Controls.Add(this.Edit_Output);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Text = "Compile Action";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CompileActionForm_Closing);
			this.Load += new EventHandler(this.CompileActionForm_Load);
		}

		/// <summary>
		/// ActionInfo's constructor sets Args["output"] to "", so a new action opens with an empty
		/// box.
		/// </summary>
		private void CompileActionForm_Load(object sender, EventArgs e)
		{
			Edit_Output.Text = (string)ainfo.Args["output"];
			Label_New.Visible = IsNew;
			foreach (string s in ainfo.CArgs)
				List_Args.Items.Add(s);
		}

		/// <summary>
		/// Runs however the form is closed. For a new action, a blank box is not stopped here, so
		/// the empty output is written back.
		/// </summary>
		private void CompileActionForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// An existing action must keep its output, so the dialog stays open.
			if (Edit_Output.Text == "" && !IsNew)
			{
				e.Cancel = true;
				return;
			}
			ainfo.Args["output"] = Edit_Output.Text;
			// Clearing and then refilling copies the list exactly, in order, so deletions and
			// additions made in the dialog reach the action.
			ainfo.CArgs.Clear();
			foreach (string s in List_Args.Items)
				ainfo.CArgs.Add(s);
			// Runs last so the tree shows the stored output, e.g. "out.exe [compile]".
			ainfo.UpdateText();
		}

		private void Edit_Output_TextChanged(object sender, System.EventArgs e)
		{
			// Shows the red "!" while an existing action's output is empty.
			Err_Output.Visible = !IsNew && Edit_Output.Text == "";
		}

		/// <summary>
		/// Items.Add accepts duplicates, so the same arg can be listed twice.
		/// </summary>
		private void Button_Add_Click(object sender, System.EventArgs e)
		{
			// A blank arg is ignored.
			if (Edit_Arg.Text != "")
				List_Args.Items.Add(Edit_Arg.Text);
		}

		private void Button_Delete_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and Delete then does nothing.
			if (List_Args.SelectedIndex != -1)
				List_Args.Items.RemoveAt(List_Args.SelectedIndex);
		}
	}
}
