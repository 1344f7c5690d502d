/*
 * A project settings dialog that copies the project's name, build targets and custom properties
 * from mainform.pinfo into its controls on Load and writes the edited values back to pinfo on
 * Closing. While it is open, the property list box is the only store of properties: each entry is
 * one "name = value" string, which is split again at its first " = " whenever it is read.
 * mainform, and IsNew if needed, must be set before the form loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PCSharpIDE
{
	public class ProjectSettingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TabPage Tab_General;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TabControl Tabs_PS;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Edit_PrjName;
		private System.Windows.Forms.ComboBox Combo_DefTarget;
		private System.Windows.Forms.Label Label_New;
		private System.Windows.Forms.Label Err_PrjName;

		/// <summary>
		/// Read on Load and Closing, so it must be assigned before the dialog is shown.
		/// </summary>
		public MainForm mainform;
		private System.Windows.Forms.TabPage Tab_Props;
		private System.Windows.Forms.Button Button_Edit;
		private System.Windows.Forms.Button Button_Delete;
		private System.Windows.Forms.Button Button_Add;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox Edit_PropVal;
		private System.Windows.Forms.ListBox List_Props;
		private System.Windows.Forms.TextBox Edit_PropName;

		/// <summary>
		/// When set, this shows the hint label, lets the name be blank without the red marker, and
		/// lets the dialog close with a blank name.
		/// </summary>
		public bool IsNew;

		public ProjectSettingsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}		

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.Tab_General = new System.Windows.Forms.TabPage();
			this.Label_New = new System.Windows.Forms.Label();
			this.Err_PrjName = new System.Windows.Forms.Label();
			this.Combo_DefTarget = new System.Windows.Forms.ComboBox();
			this.Edit_PrjName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.Tabs_PS = new System.Windows.Forms.TabControl();
			this.Tab_Props = new System.Windows.Forms.TabPage();
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.Edit_PropName = new System.Windows.Forms.TextBox();
			this.Button_Edit = new System.Windows.Forms.Button();
			this.Button_Delete = new System.Windows.Forms.Button();
			this.Button_Add = new System.Windows.Forms.Button();
			this.Edit_PropVal = new System.Windows.Forms.TextBox();
			this.List_Props = new System.Windows.Forms.ListBox();
			// 
			// Tab_General
			// 
			this.Tab_General.Controls.Add(this.Label_New);
			this.Tab_General.Controls.Add(this.Err_PrjName);
			this.Tab_General.Controls.Add(this.Combo_DefTarget);
			this.Tab_General.Controls.Add(this.Edit_PrjName);
			this.Tab_General.Controls.Add(this.label1);
			this.Tab_General.Controls.Add(this.label3);
			this.Tab_General.Location = new System.Drawing.Point(4, 4);
			this.Tab_General.Size = new System.Drawing.Size(232, 244);
			this.Tab_General.Text = "General";
			this.Tab_General.EnabledChanged += new System.EventHandler(this.Tab_General_EnabledChanged);
			// 
			// Label_New
			// 
			this.Label_New.Location = new System.Drawing.Point(5, 40);
			this.Label_New.Size = new System.Drawing.Size(220, 20);
			this.Label_New.Text = "(Leave blank and hit ok to cancel)";
			this.Label_New.Visible = false;
			this.Label_New.ParentChanged += new System.EventHandler(this.Label_New_ParentChanged);
			// 
			// Err_PrjName
			// 
			this.Err_PrjName.ForeColor = System.Drawing.Color.Red;
			this.Err_PrjName.Location = new System.Drawing.Point(230, 23);
			this.Err_PrjName.Size = new System.Drawing.Size(10, 15);
			this.Err_PrjName.Text = "!";
			this.Err_PrjName.Visible = false;
			// 
			// Combo_DefTarget
			// 
			this.Combo_DefTarget.DisplayMember = "Name";
			this.Combo_DefTarget.Location = new System.Drawing.Point(5, 80);
			this.Combo_DefTarget.Size = new System.Drawing.Size(220, 21);
			// 
			// Edit_PrjName
			// 
			this.Edit_PrjName.Location = new System.Drawing.Point(5, 20);
			this.Edit_PrjName.Size = new System.Drawing.Size(220, 20);
			this.Edit_PrjName.Text = "Edit_PrjName";
			this.Edit_PrjName.TextChanged += new System.EventHandler(this.Edit_PrjName_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Size = new System.Drawing.Size(100, 15);
			this.label1.Text = "Name:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(5, 65);
			this.label3.Size = new System.Drawing.Size(150, 15);
			this.label3.Text = "Default target:";
			// 
			// Tabs_PS
			// 
			this.Tabs_PS.Controls.Add(this.Tab_General);
			this.Tabs_PS.Controls.Add(this.Tab_Props);
			this.Tabs_PS.SelectedIndex = 0;
			this.Tabs_PS.Size = new System.Drawing.Size(240, 270);
			this.Tabs_PS.SelectedIndexChanged += new System.EventHandler(this.Tabs_PS_SelectedIndexChanged);
			// 
			// Tab_Props
			// 
			this.Tab_Props.Controls.Add(this.label4);
			this.Tab_Props.Controls.Add(this.label2);
			this.Tab_Props.Controls.Add(this.Edit_PropName);
			this.Tab_Props.Controls.Add(this.Button_Edit);
			this.Tab_Props.Controls.Add(this.Button_Delete);
			this.Tab_Props.Controls.Add(this.Button_Add);
			this.Tab_Props.Controls.Add(this.Edit_PropVal);
			this.Tab_Props.Controls.Add(this.List_Props);
			this.Tab_Props.Location = new System.Drawing.Point(4, 4);
			this.Tab_Props.Size = new System.Drawing.Size(232, 244);
			this.Tab_Props.Text = "Properties";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(5, 45);
			this.label4.Size = new System.Drawing.Size(100, 15);
			this.label4.Text = "Value:";
			this.label4.ParentChanged += new System.EventHandler(this.label4_ParentChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(5, 5);
			this.label2.Size = new System.Drawing.Size(100, 15);
			this.label2.Text = "Name:";
			this.label2.ParentChanged += new System.EventHandler(this.label2_ParentChanged);
			// 
			// Edit_PropName
			// 
			this.Edit_PropName.Location = new System.Drawing.Point(5, 20);
			this.Edit_PropName.Size = new System.Drawing.Size(220, 20);
			this.Edit_PropName.Text = "Edit_PropName";
			// 
			// Button_Edit
			// 
			this.Button_Edit.Location = new System.Drawing.Point(155, 90);
			this.Button_Edit.Size = new System.Drawing.Size(60, 23);
			this.Button_Edit.Text = "Edit";
			this.Button_Edit.Click += new System.EventHandler(this.Button_Edit_Click);
			// 
			// Button_Delete
			// 
			this.Button_Delete.Location = new System.Drawing.Point(85, 90);
			this.Button_Delete.Size = new System.Drawing.Size(60, 23);
			this.Button_Delete.Text = "Delete";
			this.Button_Delete.Click += new System.EventHandler(this.Button_Delete_Click);
			// 
			// Button_Add
			// 
			this.Button_Add.Location = new System.Drawing.Point(15, 90);
			this.Button_Add.Size = new System.Drawing.Size(60, 23);
			this.Button_Add.Text = "Add";
			this.Button_Add.Click += new System.EventHandler(this.Button_Add_Click);
			// 
			// Edit_PropVal
			// 
			this.Edit_PropVal.Location = new System.Drawing.Point(5, 60);
			this.Edit_PropVal.Size = new System.Drawing.Size(220, 20);
			this.Edit_PropVal.Text = "textBox1";
			// 
			// List_Props
			// 
			this.List_Props.Location = new System.Drawing.Point(5, 120);
			this.List_Props.Size = new System.Drawing.Size(220, 67);
			this.List_Props.SelectedIndexChanged += new System.EventHandler(this.List_Props_SelectedIndexChanged);
			// 
			// ProjectSettingsForm
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Controls.Add(this.Tabs_PS);
			this.Menu = this.mainMenu1;
			this.Text = "Project Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProjectSettingsForm_Closing);
			this.Load += new System.EventHandler(this.ProjectSettingsForm_Load);
		}

		private void Tabs_PS_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void ProjectSettingsForm_Load(object sender, System.EventArgs e)
		{
			if (IsNew)
			{
				Label_New.Visible = true;
			}
			Edit_PrjName.Text = mainform.pinfo.Name;
			foreach (TargetInfo t in mainform.pinfo.Nodes)
			{
				Combo_DefTarget.Items.Add(t);
			}
			Combo_DefTarget.SelectedItem = mainform.pinfo.DefaultTarget;

			Edit_PropName.Text = "";
			Edit_PropVal.Text = "";
			// Each pair becomes one "name = value" string, e.g. key "x" with value "1" gives "x =
			// 1".
			foreach (string s in mainform.pinfo.Props.Keys)
			{
				List_Props.Items.Add(s + " = " + mainform.pinfo.Props[s]);
			}
		}

		private void ProjectSettingsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{

			// For an existing project, a blank name cancels the close and keeps the dialog open.
			if (Edit_PrjName.Text == "" && !IsNew) { e.Cancel = true; return; }

			mainform.pinfo.Name = Edit_PrjName.Text;
			mainform.pinfo.DefaultTarget = (TargetInfo)Combo_DefTarget.SelectedItem;

			// The list is the only copy of the properties, so the dictionary is cleared and
			// rebuilt from it; PropExists keeps list names unique, so each Add gets a distinct
			// key.
			mainform.pinfo.Props.Clear();
			foreach (string s in List_Props.Items)
			{
				int i = s.IndexOf(" = ");
				// i + 3 skips the separator: "x = 1" gives i = 1, name "x" and value "1".
				mainform.pinfo.Props.Add(s.Substring(0, i), s.Substring(i + 3));
			}
		}

		private void label3_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void Tab_Linker_EnabledChanged(object sender, System.EventArgs e)
		{
		
		}

		private void Tab_General_EnabledChanged(object sender, System.EventArgs e)
		{
		
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void Label_New_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void Edit_PrjName_TextChanged(object sender, System.EventArgs e)
		{
			// A new project may have a blank name, so the red "!" marker stays hidden.
			if (IsNew) return;
			if (Edit_PrjName.Text == "")
			{
				Err_PrjName.Visible = true;
				return;
			}
			Err_PrjName.Visible = false;
		}

		private void label2_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void label4_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void List_Props_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string s = (string)List_Props.SelectedItem;
			// SelectedItem is null when nothing is selected, for example after the selected entry
			// is deleted.
			if (s == null) return;
			int i = s.IndexOf(" = ");
			Edit_PropName.Text = s.Substring(0, i);
			Edit_PropVal.Text = s.Substring(i+3);
		}

		/// <summary>
		/// Skip is the index to leave out of the check, so an entry being edited does not clash
		/// with itself; -1 checks every entry.
		/// </summary>
		private bool PropExists(string name, int skip)
		{
			for (int i = 0; i < List_Props.Items.Count; i++)
			{
				if (i == skip) continue;
				string s = (string)List_Props.Items[i];
				if (s.Substring(0, s.IndexOf(" = ")) == name) return true;
			}
			return false;
		}

		private void Button_Add_Click(object sender, System.EventArgs e)
		{
			// A blank or duplicate name is ignored without any message.
			if (Edit_PropName.Text != "")
			{
				if (!PropExists(Edit_PropName.Text, -1))
					List_Props.Items.Add(Edit_PropName.Text + " = " + Edit_PropVal.Text);
			}
		}

		private void Button_Delete_Click(object sender, System.EventArgs e)
		{
			if (List_Props.SelectedIndex != -1)
				List_Props.Items.RemoveAt(List_Props.SelectedIndex);
		}

		private void Button_Edit_Click(object sender, System.EventArgs e)
		{
			// Passing the selected index lets an entry keep its own name while its value changes,
			// but it cannot take another entry's name.
			if (List_Props.SelectedIndex != -1)
				if (!PropExists(Edit_PropName.Text, List_Props.SelectedIndex))
			{
				List_Props.Items[List_Props.SelectedIndex] = Edit_PropName.Text + " = " + Edit_PropVal.Text;
			}
		}
	}
}
