/*
 * Lists the namespace, class, interface and method-like header lines found in the editor form's
 * buffer, and reports the chosen one's line number. On Load, FillOutline scans each buffer line
 * and adds every match with its zero-based line index as tag; activating an item copies that tag
 * into lnum and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace PCSharpIDE
{
    public class OutlineForm : Form
    {
        private ListView List_Outline;
        /// <summary>
        /// Must be set before the form loads, because the Load handler reads its buffer.
        /// </summary>
        public SrcEditorForm editorfrm;
        private ColumnHeader columnHeader1;
        /// <summary>
        /// Written only when an item is activated; closing the form any other way leaves its
        /// previous value.
        /// </summary>
        public int lnum;

        public OutlineForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.List_Outline = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.List_Outline.Columns.Add(this.columnHeader1);
            this.List_Outline.Location = new Point(5, 50);
            this.List_Outline.Size = new Size(230, 215);
            this.List_Outline.View = View.Details;
            this.List_Outline.ItemActivate += new EventHandler(List_Outline_ItemActivate);

            this.columnHeader1.Text = "Item";
            this.columnHeader1.Width = 60;
            
            this.Controls.Add(this.List_Outline);
            this.Text = "Source Outline";
            this.Load += new EventHandler(OutlineForm_Load);
        }

        private void OutlineForm_Load(object sender, EventArgs e)
        {
            FillOutline();
        }

        private void FillOutline()
        {
            List_Outline.BeginUpdate();
            // The leading ^ without Multiline anchors at the start of each line's string, so a
            // line yields at most one entry.
            Regex re = new Regex("^\\s*(namespace \\w+|((public|private|protected)\\s+)?(static\\s+)?(final\\s+)?(virtual\\s+)?(override\\s+)?(static\\s+)?(new|\\w+)\\s+\\w+\\s*\\(\\s*([\\w.]+\\s+\\w+,?\\s*)*\\)|((public|private|protected)\\s+)?(abstract\\s+)?(sealed\\s+)?(class|interface)\\s+\\w+)");
            // Counts every buffer line, matched or not, so a tag of 0 means the first line.
            int lineno = 0;
            char[] blanks = {' ', '\t'};
            foreach(SrcEditorForm.line l in editorfrm.buffer)
            {
                string str = new string(l.data, 0, l.len);
                for(Match m = re.Match(str); m.Success; m = m.NextMatch())
                {
                    GroupCollection gc = m.Groups;
                    LVI lvi = new LVI(gc[0].Value.TrimStart(blanks));
                    lvi.tag = lineno;
                    List_Outline.Items.Add(lvi);
                }
                lineno ++;
            }
            List_Outline.EndUpdate();
        }

        private void List_Outline_ItemActivate(object sender, EventArgs e)
        {
            lnum = (int)((LVI)this.List_Outline.FocusedItem).tag;
            this.Close();
        }
    }
}
