/*
 * Edits one target's name and whether it is the project default, reading and writing the project
 * info held by mainform. Load copies the current name into the text box and ticks the check box if
 * this target is already the default. Closing writes both back. The caller must set tinfo and
 * mainform before the form loads, since Load uses both.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PCSharpIDE
{
	public class TargetSettingsForm : System.Windows.Forms.Form
	{
		public int index;
		/// <summary>
		/// Target being edited; Closing writes the text box into its Name.
		/// </summary>
		public TargetInfo tinfo;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Edit_TrgName;
		public MainForm mainform;
		private System.Windows.Forms.Label Label_New;
		private System.Windows.Forms.Label Err_TrgName;
		private System.Windows.Forms.CheckBox Check_Default;

		// set when we want to create a new target
		// if you hit ok with this set, it'll actually
		// create a new target if the text box is not blank
		public bool IsNew;

		public TargetSettingsForm()
		{
			InitializeComponent();

		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TargetSettingsForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label1 = new System.Windows.Forms.Label();
			this.Edit_TrgName = new System.Windows.Forms.TextBox();
			this.Label_New = new System.Windows.Forms.Label();
			this.Err_TrgName = new System.Windows.Forms.Label();
			this.Check_Default = new System.Windows.Forms.CheckBox();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Size = new System.Drawing.Size(100, 15);
			this.label1.Text = "Name:";
			this.label1.ParentChanged += new System.EventHandler(this.label1_ParentChanged);
			// 
			// Edit_TrgName
			// 
			this.Edit_TrgName.Location = new System.Drawing.Point(5, 20);
			this.Edit_TrgName.Size = new System.Drawing.Size(220, 20);
			this.Edit_TrgName.Text = "textBox1";
			this.Edit_TrgName.TextChanged += new System.EventHandler(this.Edit_TrgName_TextChanged);
			// 
			// Label_New
			// 
			this.Label_New.Location = new System.Drawing.Point(5, 40);
			this.Label_New.Size = new System.Drawing.Size(220, 20);
			this.Label_New.Text = "(Leave blank and hit ok to cancel)";
			this.Label_New.Visible = false;
			this.Label_New.ParentChanged += new System.EventHandler(this.label2_ParentChanged);
			// 
			// Err_TrgName
			// 
			this.Err_TrgName.ForeColor = System.Drawing.Color.Red;
			this.Err_TrgName.Location = new System.Drawing.Point(230, 23);
			this.Err_TrgName.Size = new System.Drawing.Size(10, 15);
			this.Err_TrgName.Text = "!";
			this.Err_TrgName.Visible = false;
			// 
			// Check_Default
			// 
			this.Check_Default.Location = new System.Drawing.Point(5, 65);
			this.Check_Default.Text = "Default";
			this.Check_Default.CheckStateChanged += new System.EventHandler(this.Check_Default_CheckStateChanged);
			// 
			// TargetSettingsForm
			// 
			this.Controls.Add(this.Check_Default);
			this.Controls.Add(this.Err_TrgName);
			this.Controls.Add(this.Label_New);
			this.Controls.Add(this.Edit_TrgName);
			this.Controls.Add(this.label1);
			this.Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
			this.Menu = this.mainMenu1;
			this.Text = "Target Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TargetForm_Closing);
			this.Load += new EventHandler(this.TargetForm_Load);

		}

		private void TargetForm_Load(object sender, EventArgs e)
		{
			Edit_TrgName.Text = tinfo.Name;
			if(IsNew)
			{
				Label_New.Visible = true;
			}

			if(mainform.pinfo.DefaultTarget == tinfo)
			{
				Check_Default.Checked = true;
			}
		}
		
		private void TargetForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// An existing target must keep a name, so cancelling the close keeps the dialog open.
			// A new target is exempt, so its blank name can be submitted.
			if(Edit_TrgName.Text == "" && !IsNew)
			{
				e.Cancel = true;
				return;
			}
			tinfo.Name = Edit_TrgName.Text;

			if(Check_Default.Checked)
			{
				mainform.pinfo.DefaultTarget = tinfo;
			}
			else
			{
				// Unchecking clears the default only when this target held it, so another target's
				// default status is left untouched.
				if(mainform.pinfo.DefaultTarget == tinfo)
				{
					mainform.pinfo.DefaultTarget = null;
				}
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		private void label1_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void label2_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void Edit_TrgName_TextChanged(object sender, System.EventArgs e)
		{
			if(IsNew)
			{
			}
			else
			{
				// Shows the red "!" beside the box while an existing target's name is empty; this
				// mirrors the check that blocks closing.
				if(Edit_TrgName.Text == "")
				{
					Err_TrgName.Visible = true;
				}
				else
				{
					Err_TrgName.Visible = false;
				}
			}
		}

		private void Check_Default_CheckStateChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
