/*
 * Implements a Windows CE source editor form that keeps the text as an ArrayList of line objects,
 * each holding a growable char array plus color runs built by line.parse. Keyboard, mouse, toolbar
 * and menu handlers update the caret position (caretR, caretC) and the scroll origin (startR,
 * startC), edit rows in place or splice them, reparse the rows they touch, and repaint either one
 * row or the whole form. The Paint handler draws the selection, then the colored runs of the
 * visible rows, then a position marker. Each input handler first sets fNoScroll; any step that has
 * already queued a full repaint clears it, and later steps then skip their partial repaint. A
 * native caret is created in Load and on every GotFocus and destroyed on LostFocus, and LoadFile
 * relies on the buffer that the Load handler creates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;
namespace PCSharpIDE
{
	/// <summary>
	/// Summary description for SrcEditorForm.
	/// </summary>
	public class SrcEditorForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Native caret functions from the Windows CE core library; the form draws its text cursor
		/// with them as a bar 2 pixels wide and one font height tall.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int ShowCaret(IntPtr hWnd);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int DestroyCaret();
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int SetCaretPos(int X, int Y);
		/// <summary>
		/// Used only by GetHWnd to find the form's native window handle.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern IntPtr SetCapture(IntPtr hWnd);
		[DllImport("coredll.dll")]
		private static extern IntPtr GetCapture();
		/// <summary>
		/// determines if the requested format is available for pasting
		/// </summary>
		/// <param name="uFormat">the format to test, which must be from ClipboardFormat</param>
		/// <remarks>As in the Win32 API, you can pass any integer as an argument, since the user may register
		/// a format atom (see RegisterClipboardFormat)</remarks>
		/// <returns>true if the format is available, false if not</returns>
		[DllImport("coredll", SetLastError=true)]
		private static extern bool IsClipboardFormatAvailable(ClipboardFormats uFormat);
		/// <summary>
		/// The toolbar shows these two images on its Home and End buttons.
		/// </summary>
		private ImageList imageList1;
		private ToolBar toolBar1;
		private InputPanel inputPanel1;
		/// <summary>
		/// Horizontal scroll origin: the first visible column, subtracted from a column before
		/// multiplying by the character width.
		/// </summary>
		private int startC;
		/// <summary>
		/// Vertical scroll origin: the buffer index of the row drawn at the top of the client area.
		/// </summary>
		private int startR;
		/// <summary>
		/// Holds one line object per text row, in file order; the Load handler creates it with a
		/// single empty row.
		/// </summary>
		public ArrayList buffer;
		/// <summary>
		/// Caret column as an index into the current row's data; the typing and Tab code pad the
		/// row with spaces when this lies past its end.
		/// </summary>
		private int caretC;
		/// <summary>
		/// Caret row as an index into buffer.
		/// </summary>
		private int caretR;
		/// <summary>
		/// Drag anchor row; MouseUp swaps the anchor and end so that the anchor comes first.
		/// </summary>
		private int selStartR;
        /// <summary>
        /// -1 means no drag has begun since the last ReplaceSelected, and the mouse move and
        /// release handlers then ignore the mouse.
        /// </summary>
        private int selStartC = -1;
        /// <summary>
        /// Drag end column; while dragging it may lie before the anchor.
        /// </summary>
        private int selEndC;
        private int selEndR;
		/// <summary>
		/// Stays null until LoadFile or Save As sets it; SaveFile does nothing while it is null.
		/// </summary>
		public string filename = null;
		/// <summary>
		/// When set, typing writes over the character under the caret instead of shifting the rest
		/// of the row right.
		/// </summary>
		private bool fOverwrite = false;
		/// <summary>
		/// When set (the default), the arrow keys scroll the view by 5 rows or columns and leave
		/// the caret where it is.
		/// </summary>
		private bool fNavMode = true;
		private Font drawFont;
		private MenuItem Menu_Position;
		private Brush drawBrush;
		/// <summary>
		/// Pixel height of one row, measured from the font in the Load handler.
		/// </summary>
		private int fontHeight;
		/// <summary>
		/// Set in the Load handler: w is the measured width of "a" and s the width measured for an
		/// empty string; every caret x is (column - startC) * w + s.
		/// </summary>
		private float w,s;
		private MenuItem menuItem2;
		private MenuItem Menu_Insert;
		private MenuItem Menu_Navigation;
		/// <summary>
		/// Number of rows and columns that fit in the client area, computed once in the Load
		/// handler.
		/// </summary>
		private int maxR, maxC;
		private ToolBarButton toolBarButton2;
		private ToolBarButton toolBarButton3;
		private MenuItem menuItem5;
		private MenuItem Menu_Save;
		private MenuItem menuItem9;
		private MenuItem menuItem6;
		/// <summary>
		/// Cleared by any step that has already invalidated the whole form, so that later steps
		/// skip a redundant partial repaint or caret move.
		/// </summary>
		private bool fNoScroll = false;
		/// <summary>
		/// Set by every edit and cleared by LoadFile and by a SaveFile that succeeds; while it is
		/// set, Closing asks whether to save.
		/// </summary>
		private bool changed = false;
		public MainForm mainform;
		private MainMenu mainMenu1;
		private MenuItem MainMenu_Windows;
		private MenuItem Menu_Close;
		private MenuItem Menu_SaveAs;
		private MenuItem menuItem11;
		/// <summary>
		/// True after a drag ends away from its start point; typing, Enter, Delete, Backspace, Tab
		/// and Paste then replace the selected text instead of editing at the caret.
		/// </summary>
		private bool IsSelected = false;
		private ContextMenu contextMenu1;
		private MenuItem menuItem16;
		private MenuItem menuItem17;
		private MenuItem Context_Cut;
		private MenuItem Context_Copy;
		private MenuItem Context_Paste;
		private MenuItem Menu_Outline;
		private MenuItem Menu_Reformat;
		/// <summary>
		/// One text row: data holds the characters in [0, len), size is the allocated length of
		/// data, and each reg_start[k] / reg_color[k] pair gives the start index and color of a
		/// run. The int and split constructors leave the run lists null, so parse must run before
		/// such a row is painted.
		/// </summary>
		public class line
		{
			public int len;
			public int size;
			public char[] data;
			/// <summary>
			/// Tokens that exactly match one of these words (case matters) are painted blue.
			/// </summary>
			static string[] colored1 = {"private","public","protected","static","sealed","final","using",
								  "namespace", "class","interface","this","base",
								  "true","false","void","int","bool","char","string",
								  "if","foreach","for","while","do",
								  "switch","case",
										 "new","in","as","get","set","value","return","goto","break"};
			/// <summary>
			/// Each of these characters ends a token and is emitted as a one-character token of its
			/// own.
			/// </summary>
			static string delims = " #/*'\"\\.,;(){}=<>!&^%~";
			public ArrayList reg_start;
			public ArrayList reg_color;
			/// <summary>
			/// Capacity equals length here, so the first character typed into a loaded row triggers
			/// expand.
			/// </summary>
			public line(String s)
			{
				this.data = s.ToCharArray();
				this.len = this.size = data.Length;
				parse();
			}
			/// <summary>
			/// Empty row with 50 free slots and empty run lists, so it can be painted without
			/// calling parse.
			/// </summary>
			public line()
			{
				this.len = 0;
				this.size = 50;
				this.data = new char[size];
				reg_start = new ArrayList();
				reg_color = new ArrayList();
			}
			/// <summary>
			/// Empty row with capacity s; its run lists stay null.
			/// </summary>
			public line(int s)
			{
				this.len = 0;
				this.size = s;
				this.data = new char[size];
			}
			/// <summary>
			/// Split constructor: copies s from index a to its end into a new row with 50 spare
			/// slots. For example, s = "abcdef" and a = 2 give "cdef" with len 4 and size 54; the
			/// caller truncates the original row itself.
			/// </summary>
			public line(line s, int a)
			{
				this.len = s.len - a;
				this.size = this.len+50;
				this.data = new char[size];
				int i = a, j=0;
				while(i<s.len)
				{
					this.data[j] = s.data[i];
					i++;j++;
				}
			}
			/// <summary>
			/// Grows the capacity by 50 and copies the existing characters into the new array.
			/// </summary>
			public void expand()
			{
				this.size += 50;
				char[] d = new char[size];
				this.data.CopyTo(d,0);
				this.data = d;
			}
			/// <summary>
			/// Grows the capacity by l plus 50 spare slots; for example, size 10 and l = 3 give 63.
			/// </summary>
			public void expand(int l)
			{
				this.size += l;
				this.size += 50;
				char[] d = new char[size];
				this.data.CopyTo(d,0);
				this.data = d;
			}
			/// <summary>
			/// Exact, case-sensitive membership test, in linear order.
			/// </summary>
			private bool contains(String s, String[] a)
			{
				foreach(String st in a)
				{
					if (st == s)
					{
						return true;
					}
				}
				return false;
			}
			/// <summary>
			/// Splits data[0..len] into tokens at the delimiter characters and colors each one from
			/// flags that carry across tokens within the row. Because the flags are local, nothing
			/// carries from one row to the next. A run is appended only when a token's color
			/// differs from the previous run, so neighbouring tokens of the same color merge. Trace
			/// "ab(": at '(' the word "ab" is emitted first, then "(" alone, then an empty final
			/// token at len.
			/// </summary>
			public void parse()
			{
				if (reg_start == null)
				{
					reg_start = new ArrayList();
					reg_color = new ArrayList();
				}
				else
				{
					reg_start.Clear();
					reg_color.Clear();
				}
				int start=0;
				int index=0;
				Color color = Color.Black;
				String word_buffer;
				bool para=false, squote=false, dquote=false, comm_sing=false, comm_mult=false, dupe=false;
				bool is_define=false;
				// The loop runs to len inclusive so that the last token, which may be empty, is
				// always flushed.
				for(int i=0;i<=(this.len); i++)
				{
					word_buffer = null;
					if (i == this.len)
					{
						word_buffer = new String(data, start, i-start);
					}
					else if(delims.IndexOf(data[i])!=-1)
					{
						// When a word precedes the delimiter, i steps back so the word is emitted
						// now and the delimiter is emitted alone on the next pass.
						if (i-start != 0)
							i--;
						word_buffer = new String(data, start, i-start+1);
					}
					if (word_buffer != null)
					{
						// Once a "//" comment starts, every remaining token on the row is gray.
						if (comm_sing)
						{
							color = Color.Gray;
						}
						else if (comm_mult)
						{
							color = Color.Gray;
							// dupe records that the previous token was "*", so a following "/"
							// closes the block comment and anything else resets it.
							if (dupe)
							{
								if (word_buffer == "/")
									comm_mult = false;
								else dupe = false;
							}
							if (word_buffer == "*")
								dupe = true;
						}
						else
						{
							// para means the previous token was "/": a second "/" or a "*" turns
							// it into a comment, and start moves back one so the gray run begins
							// at the first slash.
							if (para)
							{
								if (word_buffer == "/")
								{
									comm_sing = true;
									color = Color.Gray;
									start--;
									if ((int)reg_start[index-1] == start)
									{
										index--;
									}
								}
								else if (word_buffer == "*")
								{
									comm_mult = true;
									color = Color.Gray;
									start--;
									if ((int)reg_start[index-1] == start)
									{
										index--;
									}
								}
								else para = false;
							}
							if (!comm_sing && !comm_mult)
							{
								if (word_buffer == "/")
								{
									para = true; // wait for next char to determine if comment or division
									color = Color.Black;
								}
								else if (is_define)
								{
									color = Color.Green;
								}
								else if(squote)
								{
									if (word_buffer=="'") squote = false;
								}
								else if(dquote)
								{
									if (word_buffer =="\"") dquote = false;
								}
								else if(word_buffer=="#")
								{
									is_define = true;
									color = Color.Green;
								}
								else if(word_buffer=="'")
								{
									if (squote)squote = false;
									else squote = true;
									color = Color.Yellow;
								}
								else if(word_buffer=="\"")
								{
									if (dquote)dquote = false;
									else dquote = true;
									color = Color.Orange;
								}
								else if(contains(word_buffer, colored1))
								{
									color = Color.Blue;
								}
								else // number
								{
									bool is_num=true;
									for(int i1=0;i1<word_buffer.Length;i1++)
									{
										char ch = word_buffer[i1];
										if (ch < '0' || ch > '9')
										{
											is_num=false;
											break;
										}
									}
									if (is_num)
										color = Color.DarkBlue;
									else
										color = Color.Black;
								}
							}
						}
						// A new run starts only when the color changes, which merges neighbouring
						// tokens of the same color.
						if (index == 0 || color != (Color)reg_color[index-1])
						{
							index++;
							reg_start.Add(start);
							reg_color.Add(color);
						}
						// The next token begins just after the current delimiter or word.
						start = i+1;
					}
				}
			}
		}
		/// <summary>
		/// Only the designer setup runs here; the buffer, font metrics and caret are created in the
		/// Load handler.
		/// </summary>
		public SrcEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SrcEditorForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.Menu_Save = new System.Windows.Forms.MenuItem();
			this.Menu_SaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.Menu_Close = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.Menu_Reformat = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.Menu_Insert = new System.Windows.Forms.MenuItem();
			this.Menu_Navigation = new System.Windows.Forms.MenuItem();
			this.MainMenu_Windows = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.Menu_Position = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.Context_Cut = new System.Windows.Forms.MenuItem();
			this.Context_Copy = new System.Windows.Forms.MenuItem();
			this.Context_Paste = new System.Windows.Forms.MenuItem();
			this.Menu_Outline = new System.Windows.Forms.MenuItem();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem5);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			this.mainMenu1.MenuItems.Add(this.MainMenu_Windows);
			this.mainMenu1.MenuItems.Add(this.Menu_Position);
			// 
			// menuItem5
			// 
			this.menuItem5.MenuItems.Add(this.Menu_Save);
			this.menuItem5.MenuItems.Add(this.Menu_SaveAs);
			this.menuItem5.MenuItems.Add(this.menuItem11);
			this.menuItem5.MenuItems.Add(this.Menu_Close);
			this.menuItem5.Text = "File";
			// 
			// Menu_Save
			// 
			this.Menu_Save.Text = "Save";
			this.Menu_Save.Click += new System.EventHandler(this.Menu_Save_Click);
			// 
			// Menu_SaveAs
			// 
			this.Menu_SaveAs.Text = "Save As...";
			this.Menu_SaveAs.Click += new System.EventHandler(this.Menu_SaveAs_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Text = "-";
			// 
			// Menu_Close
			// 
			this.Menu_Close.Text = "Close";
			this.Menu_Close.Click += new System.EventHandler(this.Menu_Close_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.Menu_Reformat);
			this.menuItem2.MenuItems.Add(this.Menu_Outline);
			this.menuItem2.MenuItems.Add(this.menuItem17);
			this.menuItem2.MenuItems.Add(this.menuItem16);
			this.menuItem2.Text = "Tools";
			// 
			// Menu_Reformat
			// 
			this.Menu_Reformat.Text = "Reformat code";
			this.Menu_Reformat.Click += new System.EventHandler(this.Menu_Reformat_Click);
			// 
			// menuItem17
			// 
			this.menuItem17.Text = "-";
			// 
			// menuItem16
			// 
			this.menuItem16.MenuItems.Add(this.Menu_Insert);
			this.menuItem16.MenuItems.Add(this.Menu_Navigation);
			this.menuItem16.Text = "Options";
			// 
			// Menu_Insert
			// 
			this.Menu_Insert.Checked = true;
			this.Menu_Insert.Text = "Insert";
			this.Menu_Insert.Click += new System.EventHandler(this.Menu_Insert_Click);
			// 
			// Menu_Navigation
			// 
			this.Menu_Navigation.Checked = true;
			this.Menu_Navigation.Text = "Navigation";
			this.Menu_Navigation.Click += new System.EventHandler(this.Menu_Navigation_Click);
			// 
			// MainMenu_Windows
			// 
			this.MainMenu_Windows.MenuItems.Add(this.menuItem9);
			this.MainMenu_Windows.Text = "Windows";
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "New...";
			// 
			// Menu_Position
			// 
			this.Menu_Position.Enabled = false;
			this.Menu_Position.MenuItems.Add(this.menuItem6);
			this.Menu_Position.Text = "ttt";
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "Save";
			// 
			// imageList1
			// 
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// toolBar1
			// 
			this.toolBar1.BackColor = System.Drawing.Color.White;
			this.toolBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.toolBar1.Buttons.Add(this.toolBarButton2);
			this.toolBar1.Buttons.Add(this.toolBarButton3);
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.ImageIndex = 0;
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.ImageIndex = 1;
			// 
			// inputPanel1
			// 
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.Add(this.Context_Cut);
			this.contextMenu1.MenuItems.Add(this.Context_Copy);
			this.contextMenu1.MenuItems.Add(this.Context_Paste);
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// Context_Cut
			// 
			this.Context_Cut.Text = "Cut";
			this.Context_Cut.Click += new System.EventHandler(this.Context_Cut_Click);
			// 
			// Context_Copy
			// 
			this.Context_Copy.Text = "Copy";
			this.Context_Copy.Click += new System.EventHandler(this.Context_Copy_Click);
			// 
			// Context_Paste
			// 
			this.Context_Paste.Text = "Paste";
			this.Context_Paste.Click += new System.EventHandler(this.Context_Paste_Click);
			// 
			// Menu_Outline
			// 
			this.Menu_Outline.Text = "Outline";
			this.Menu_Outline.Click += new System.EventHandler(this.Menu_Outline_Click);
			// 
			// SrcEditorForm
			// 
			this.ContextMenu = this.contextMenu1;
			this.Controls.Add(this.toolBar1);
			this.KeyPreview = true; // Mono's toolbar keeps the focus after a click
			this.Menu = this.mainMenu1;
			this.Text = "SrcEditorForm";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SrcEditorForm_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SrcEditorForm_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SrcEditorForm_Closing);
			this.GotFocus += new System.EventHandler(this.SrcEditorForm_GotFocus);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SrcEditorForm_KeyPress);
			this.Load += new System.EventHandler(this.SrcEditorForm_Load);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SrcEditorForm_MouseUp);
			this.Closed += new System.EventHandler(this.SrcEditorForm_Closed);
			this.LostFocus += new System.EventHandler(this.SrcEditorForm_LostFocus);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SrcEditorForm_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SrcEditorForm_MouseMove);

		}
		// Arrows and Tab are the editor's own keys; Mono would move the focus to the toolbar
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Returns false without calling the base, so arrows and Tab are not consumed as dialog
			// navigation and arrive in KeyDown.
			return false;
		}
		/// <summary>
		/// Obtains a control's native handle through mouse capture: it saves the current capture
		/// owner, captures with the control, reads GetCapture, releases the capture, and then
		/// restores the previous owner.
		/// </summary>
		public static IntPtr GetHWnd(Control ctrl)
		{
			IntPtr hWndCapture = GetCapture();

			ctrl.Capture = true;
			IntPtr hWnd = GetCapture();
			ctrl.Capture = false;

			SetCapture(hWndCapture);
			return hWnd;
		}
		/// <summary>
		/// Reads the file line by line into parsed rows and returns true, resetting changed and the
		/// title. A missing file yields a single empty row and a message. Any other exception
		/// closes the form and returns false without setting filename.
		/// </summary>
		public bool LoadFile(string filename)
		{
			// Existing rows are dropped first, so a failed read leaves only the rows read before
			// the error.
			this.buffer.Clear();
			try
			{
				StreamReader sr = File.OpenText(filename);
				String s="";
				while((s=sr.ReadLine()) != null)
				{
					this.buffer.Add(new line(s));
				}
				sr.Close();
			}
			catch(Exception y)
			{
				if (!(y is FileNotFoundException))
				{
					this.Close();
					return false;
				}
				else
				{
					MessageBox.Show( "File not found, empty created.", filename );
					this.buffer.Add(new line(""));
				}
			}
			this.filename = filename;
			this.Text = filename;
			this.Invalidate();
			this.changed = false;
			return true;
		}
		/// <summary>
		/// Recreates the file and writes the first len characters of each row followed by a line
		/// terminator. changed is cleared only when no exception occurs; errors are shown in a
		/// message box and the flag stays set.
		/// </summary>
		public void SaveFile()
		{
			try
			{
				if (filename==null)
					return;
				using (FileStream f = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
				{
					StreamWriter sw = new StreamWriter(f);
					foreach(line i in this.buffer)
					{
						sw.WriteLine(i.data,0,i.len);
					}
					// The StreamWriter itself is never disposed, so without this flush its
					// buffered text would be lost when the using block closes the FileStream.
					sw.Flush();
				}
				changed = false;
			}
			catch(Exception y)
			{
				MessageBox.Show( y.Message, filename );
			}
		}
		/// <summary>
		/// Sets up the empty buffer, font metrics, visible size and caret, so it must run before
		/// any editing or painting handler.
		/// </summary>
		private void SrcEditorForm_Load(object sender, System.EventArgs e)
		{
			this.buffer = new ArrayList();
			this.buffer.Add(new line(""));
			this.startR = 0;
			this.startC = 0;
			Graphics g = CreateGraphics();
			this.drawBrush = new SolidBrush( System.Drawing.Color.Black );
			this.drawFont = new Font("Courier New",8f,FontStyle.Regular);
			this.s = g.MeasureString("", this.drawFont).Width;
			this.w = g.MeasureString("a",this.drawFont).Width;
			this.fontHeight = (int)g.MeasureString("ab",this.drawFont).Height;
			// The 3 pixels on the right are left for the position bar that Paint draws there. For
			// example, a width of 240 and w = 6 give (237 / 6) = 39 columns.
			this.maxC = (int)((this.ClientSize.Width-3)/w);
			// The extra row counts a partly visible last row; for example, a height of 268 and
			// fontHeight 13 give 20 + 1 = 21.
			this.maxR = this.ClientSize.Height/fontHeight+1;
			g.Dispose();
			// The caret needs the native handle, which GetHWnd obtains through capture.
			CreateCaret(GetHWnd(this),IntPtr.Zero,2,fontHeight);
			SetCaretPos(this.ClientRectangle.Left,this.ClientRectangle.Top + 2);
			ShowCaret(GetHWnd(this));
			this.Menu_Position.Text = "1:1";
			this.caretR=this.caretC=0;
			this.Invalidate();
		}
		/// <summary>
		/// Paints the selection background first so that text is drawn over it, then the colored
		/// runs of the visible rows, then the right-hand position bar and an end-of-text mark.
		/// </summary>
		private void SrcEditorForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Brush br = new SolidBrush(Color.Bisque);
			if (selStartC != -1)
			{
				// Two branches cover both drag directions, because only MouseUp orders the anchor
				// before the end.
				if (selStartR <= selEndR)
				{
					for(int r=selStartR; r<=selEndR; r++)
					{
						// The first selected row starts at the anchor column; later rows start at
						// 0, and every row but the last is filled to its end.
						int f1 = (r!=selStartR)?0:selStartC;
						int len = (r==selEndR)?(selEndC-f1):(((line)this.buffer[r]).len-f1);
						g.FillRectangle(br,(int)((f1-startC)*w),(r-startR)*fontHeight,(int)(len*w),fontHeight );
					}
				}
				else
				{
					for(int r=selEndR; r<=selStartR; r++)
					{
						int f1 = (r!=selEndR)?0:selEndC;
						int len = (r==selStartR)?(selStartC-f1):(((line)this.buffer[r]).len-f1);
						g.FillRectangle(br,(int)((f1-startC)*w),(r-startR)*fontHeight,(int)(len*w),fontHeight );
					}
				}
			}
			int i=this.startR,l1,l2;
			line l;
			// Rows from startR up to the smaller of buffer.Count and startR + maxR.
			for(;i<(buffer.Count > maxR+startR?maxR+startR:buffer.Count);i++)
			{
				l = (line) this.buffer[i];
				for(int j=0; j<l.reg_color.Count; j++)
				{
					l1=(int) l.reg_start[j];
					// Runs are in increasing order, so a run starting past the right edge ends
					// this row.
					if (l1 > maxC + startC) break;
					// A run ends where the next one starts, and the last run ends at len.
					l2=(j==l.reg_color.Count-1)?l.len:((int) l.reg_start[j+1]);
					if (l2 >= startC)
					{
						// The run is cut one column past the visible width so a partial character
						// still shows; runs that start left of startC are drawn at a negative x.
						if (l2 > maxC + startC) l2 = maxC + startC + 1;
						using (Brush b = new SolidBrush((Color)l.reg_color[j]))
							g.DrawString(new String(l.data,l1,l2-l1),drawFont,
								b,(l1-startC)*w,(i-startR)*fontHeight);
					}
				}
			}
			Pen pen = new Pen(Color.Black);
			g.DrawLine(pen,this.ClientSize.Width-2,0,this.ClientSize.Width-2,this.ClientSize.Height-1);
			int y;
			// The red marker's height tracks the view top in navigation mode and the caret row
			// otherwise. For example, ref_val 9 with 100 rows and height 200 gives (10 / 100) *
			// 200 - 1 = 19.
			int ref_val = fNavMode?startR:caretR;
			
			if (ref_val >= buffer.Count) y = ClientSize.Height-2;
			else
			{
				y = (int) ((float)(ref_val + 1) / buffer.Count * ClientSize.Height - 1);
			}
			pen.Color = Color.Red;
			g.DrawLine(pen,this.ClientSize.Width-3,y,this.ClientSize.Width-1,y);
			// A short red line is drawn just below the last row to mark the end of the text.
			y = (buffer.Count - startR)*fontHeight + 2;
			g.DrawLine(pen,2,y,15,y);

			pen.Dispose();
			br.Dispose();
		}
		/// <summary>
		/// Scrolls so the caret is visible: a column outside the view puts startC one column before
		/// the caret, and a row outside the view puts it at the top. When either scroll happened,
		/// or fNoScroll was already clear, it repaints everything and moves the caret; otherwise
		/// the caller does both.
		/// </summary>
		private void AdjustStart()
		{
			if (caretC < startC || caretC >= maxC+startC)
			{
				startC = caretC > 0?caretC-1:0;
				fNoScroll = false;
			}
			if (caretR < startR || caretR >= maxR+startR)
			{
				startR = caretR;
				fNoScroll = false;
			}
			if (!fNoScroll)
			{
				this.Invalidate();
				SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			}
		}

		/// <summary>
		/// Handles printable characters; the listed control codes are skipped here, and backspace,
		/// tab and Enter are handled in KeyDown.
		/// </summary>
		private void SrcEditorForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			fNoScroll = true;
            line l;
            int i,j,k;
			switch(e.KeyChar)
			{
				case (char)8: /* backspace */
				case (char)9: /* tab */
				case (char)13: /* cr */
				case (char)17: /* hand */
					break;
				default:
					changed = true;
					// With a selection, the character replaces the whole selected text.
					if (IsSelected)
					{
						this.ReplaceSelected(""+e.KeyChar);
						break;
					}
					// A caret below the last row first gets empty rows appended up to its row.
					if (this.caretR >= buffer.Count)
					{
						for(i=buffer.Count; i<this.caretR+1; i++)
						{
							this.buffer.Add(new line());
						}
						l = (line)this.buffer[caretR];
					}
					else
					{
						l = (line)this.buffer[caretR];
					}
					// A caret past the row end pads the gap with spaces; expand leaves 50 spare
					// slots, so there is room for the new character.
					if (l.len < this.caretC)
					{
						l.expand(this.caretC-l.len);
						for(j=l.len; j<this.caretC; j++)
							l.data[j] = ' ';
						l.len = this.caretC;
					}
					else
					{
						// A full row grows before inserting, because the shift below writes one
						// slot past len.
						if (l.len == l.size)
							l.expand();
					}
					if (!this.fOverwrite)
					{
						// Insert mode shifts the tail right by one from the end down to the caret
						// and grows len; buffer[caretR] is the same object as l.
						for(j=(((line)this.buffer[caretR]).len++); j>caretC; j--)
							l.data[j]=l.data[j-1];
					}
					else if (caretC == l.len)
						l.len++;
					l.data[caretC++] = e.KeyChar;
					// Reaching the right edge scrolls one column and forces a full repaint.
					if (caretC == startC + maxC)
					{
						startC++;
						this.Invalidate();
						fNoScroll = false;
					}
					AdjustStart();
					// Invalidate only queues a repaint, so reparsing after AdjustStart still
					// happens before the row is drawn.
					l.parse();
					// With no scroll, only this row is repainted and the caret and position text
					// are updated here.
					if (fNoScroll)
					{
						this.Invalidate(new Rectangle(0,(caretR-startR)*fontHeight,this.ClientSize.Width,fontHeight));
						SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
						this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					}
					break;
			}
		}

		/// <summary>
		/// Handles navigation and editing keys; the toolbar and Backspace also call it directly
		/// with a null sender.
		/// </summary>
		private void SrcEditorForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			fNoScroll = true;
			line l;
            int i,j,k;
			switch(e.KeyCode)
			{
				case Keys.Up: // up 38
					if (this.fNavMode)
					{
						if (this.startR != 0)
						{
							// Navigation mode scrolls five rows and stops at row 0.
							this.startR -= 5;
							if (this.startR < 0)
								this.startR = 0;
							this.Invalidate();
						}
					}
					else
					{
						if (this.caretR != 0)
						{
							--this.caretR;
							// Moving to a shorter row puts the caret at that row's end, scrolling
							// left if that end lies before the view.
							if (this.caretC > ((line)this.buffer[caretR]).len)
							{
								this.caretC = ((line)this.buffer[caretR]).len;
								if (this.caretC < this.startC)
								{
									this.startC = caretC>0?caretC-1:0;
									this.Invalidate();
									fNoScroll = false;
								}
							}
							if (this.caretR < this.startR)
							{
								startR--;
								if (fNoScroll)
									this.Invalidate();
							}
							else
							{
								// Without a scroll only the 3-pixel position bar is repainted,
								// since its marker follows the caret row.
								if (fNoScroll)
									this.Invalidate(new Rectangle(this.ClientSize.Width-3,0,3,this.ClientSize.Height));
							}
							this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
						}
					}
					// Runs in both modes, so in navigation mode the caret moves on screen as the
					// view scrolls.
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					break;
				case Keys.Down: // down 40
					if (this.fNavMode)
					{
						if (this.startR < buffer.Count-1)
						{
							// Scrolls five rows and stops at the last row.
							this.startR += 5;
							if (this.startR >= buffer.Count)
								this.startR = buffer.Count-1;
							this.Invalidate();
						}
					}
					else
					{
						// The caret never moves below the last row.
						if(this.caretR+1 < this.buffer.Count)
						{
							++this.caretR;
							if (this.caretC > ((line)this.buffer[caretR]).len)
							{
								this.caretC = ((line)this.buffer[caretR]).len;
								if (this.caretC < this.startC)
								{
									this.startC = caretC>0?caretC-1:0;
									this.Invalidate();
									fNoScroll = false;
								}
							}
							if (this.caretR >= maxR+startR)
							{
								startR++;
								if (fNoScroll)
									this.Invalidate();
							}
							else
							{
								if (fNoScroll)
									this.Invalidate(new Rectangle(this.ClientSize.Width-3,0,3,this.ClientSize.Height));
							}
							this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
						}
					}
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					break;
				case Keys.Right: // right 39
					if (this.fNavMode)
					{
						this.startC += 5;
						this.Invalidate();
					}
					else
					{
						// At the row end the caret wraps to column 0 of the next row, resetting
						// the horizontal scroll.
						if(this.caretC == ((line)this.buffer[caretR]).len)
						{
							if (this.caretR+1<this.buffer.Count)
							{
								this.caretC = 0;++this.caretR;
								if (this.caretR >= maxR+startR)
								{
									this.startR++;
									this.Invalidate();
									fNoScroll = false;
								}
								if (this.startC != 0)
								{
									this.startC = 0;
									if (fNoScroll)
										this.Invalidate();
								}
								else
								{
									if (fNoScroll)
										this.Invalidate(new Rectangle(this.ClientSize.Width-3,0,3,this.ClientSize.Height));
								}
							}
						}
						else
						{
							++this.caretC;
							if (this.caretC >= maxC+this.startC)
							{
								++this.startC;
								this.Invalidate();
							}
						}
						this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					}
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					break;
				case Keys.Left: // left 37
					if (this.fNavMode)
					{
						if (this.startC != 0)
						{
							this.startC -= 5;
							if (this.startC < 0) this.startC = 0;
							this.Invalidate();
						}
					}
					else
					{
						if(this.caretC != 0)
						{
							--this.caretC;
							if (this.caretC < this.startC)
							{
								--this.startC;
								this.Invalidate();
							}
						}
						else
						{
							// At column 0 the caret wraps to the end of the previous row; if that
							// end lies off the right edge, the view starts at it.
							if(this.caretR > 0)
							{
								--this.caretR;this.caretC = ((line)this.buffer[caretR]).len;
								if (this.caretR < this.startR)
								{
									this.startR--;
									this.Invalidate();
									fNoScroll = false;
								}
								if (this.caretC >= maxC+this.startC)
								{
									this.startC = this.caretC;
									if (fNoScroll)
										this.Invalidate();
								}
							}
						}
						this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					}
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					break;
				case Keys.Home: // home 36
					this.caretC = 0;
					if (this.startC != 0)
					{
						this.startC = 0;
						this.Invalidate();
					}
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					break;
				case Keys.End: // end 35
					// If the row end lies off screen, the view starts one column before it.
					this.caretC = ((line)this.buffer[caretR]).len;
					if (this.caretC >= maxC+startC)
					{
						this.startC = caretC>0?caretC-1:0;
						this.Invalidate();
					}
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					break;
				// Splits the row at the caret: the tail becomes a new row inserted after it and
				// the original is truncated, then both rows are reparsed.
				case Keys.Enter: // enter 13
					changed = true;
					if (IsSelected)
					{
						this.ReplaceSelected("\r\n");
						break;
					}
					l = (line) this.buffer[caretR];
					if (caretC < l.len)
					{
						// The tail is copied before len is cut, because the split constructor
						// reads up to the old len.
						line b = new line(l,caretC);
						l.len = caretC;
						this.buffer.Insert(++caretR,b);
					}
					else
					{
						this.buffer.Insert(++caretR,new line());
					}
					l.parse();
					((line)this.buffer[caretR]).parse();
					caretC = 0;
					if (caretR >= maxR+startR)
					{
						this.startR++;
						fNoScroll = false;
						this.Invalidate();
					}
					if (startC != 0)
					{
						this.startC = 0;
						if (fNoScroll)
							this.Invalidate();
					}
					else
					{
						if (fNoScroll)
							this.Invalidate(new Rectangle(0,(caretR-startR-1)*fontHeight,this.ClientSize.Width,this.ClientSize.Height));
					}
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					break;
				case Keys.Delete: // delete 46
					changed = true;
					// Brings the caret into view before deleting.
					AdjustStart();
					if (IsSelected)
					{
						this.ReplaceSelected("");
						break;
					}
					if (caretR >= buffer.Count) break;
					l = (line) this.buffer[caretR];
					// Inside the row, the characters after the caret shift left one place.
					if (caretC < l.len)
					{
						for(i = caretC; i<l.len-1; i++)
							l.data[i] = l.data[i+1];
						l.len--;
						this.Invalidate(new Rectangle(0,(caretR-startR)*fontHeight,ClientSize.Width,fontHeight));
					}
					else if ( caretR < this.buffer.Count-1)
					{
						// At or past the row end, the next row is joined on, with spaces filling
						// any gap. For example, "ab" with the caret at 4 and a next row "cd" gives
						// "ab  cd" with len 6.
						line l1 = ((line) this.buffer[caretR+1]);
						l.expand(caretC-l.len+l1.len);
						for(i=l.len; i<caretC; i++)
							l.data[i] = ' ';
						k = caretC;
						for(j=0; j<l1.len; j++, k++)
							l.data[k] = l1.data[j];
						l.len = caretC + l1.len;
						this.buffer.RemoveAt(caretR+1);
						l1.parse();
						this.Invalidate();
					}
					l.parse();
					break;
				// Moves the caret one place left, or to the end of the previous row, and then
				// reuses Delete. For example, at column 0 of row 3 the caret goes to the end of
				// row 2 and Delete joins row 3 onto it.
				case Keys.Back: // backspace 8
					changed = true;
					if (IsSelected)
					{
						this.ReplaceSelected("");
						break;
					}
					if (caretC == 0)
					{
						if (caretR == 0)
							break;
						--caretR;
						caretC = ((line)buffer[caretR]).len;
					}
					else
					{
						--caretC;
					}
					this.SrcEditorForm_KeyDown(null,new KeyEventArgs(Keys.Delete));
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					break;
				// Inserts four spaces at the caret, padding first if the caret is past the row
				// end.
				case Keys.Tab:
					changed = true;
					if (IsSelected)
					{
						this.ReplaceSelected("\t");
						break;
					}
					if (this.caretR >= buffer.Count)
					{
						for(i=buffer.Count; i<this.caretR+1; i++)
						{
							this.buffer.Add(new line());
						}
						l = (line)this.buffer[caretR];
					}
					else
					{
						l = (line)this.buffer[caretR];
					}
					if (l.len < this.caretC)
					{
						l.expand(this.caretC-l.len);
						for(j=l.len; j<this.caretC; j++)
							l.data[j] = ' ';
						l.len = this.caretC;
					}
					else
					{
						// Grows the row when fewer than four slots past len might be free, so the
						// four-place shift stays inside data.
						if (l.len >= l.size-4)
							l.expand();
					}
					// Shifts the tail right by four, from the last character down to the caret.
					for(k=((line)this.buffer[caretR]).len-1; k>=caretC;k--)
						l.data[k+4] = l.data[k];
					l.len += 4;
					l.data[caretC++]=' ';
					l.data[caretC++]=' ';
					l.data[caretC++]=' ';
					l.data[caretC++]=' ';
					l.parse();
					AdjustStart();
					this.Invalidate(new Rectangle(0,(caretR-startR)*fontHeight,this.ClientSize.Width,fontHeight));
					SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
					this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
					break;
			}
		}

		/// <summary>
		/// Ends a drag: it maps the point to a row and column as MouseDown does, clamped to the
		/// text. A release on the anchor clears the selection; otherwise it sets IsSelected and
		/// swaps the ends so start precedes end, which ReplaceSelected, Cut and Copy rely on.
		/// </summary>
		private void SrcEditorForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (selStartC == -1 || e.Button != MouseButtons.Left)
				return;
			this.fNoScroll = true;
			this.caretR = e.Y/this.fontHeight+startR;
			if (this.caretR < 0) this.caretR = 0;
			if (this.caretR >= this.buffer.Count) this.caretR = this.buffer.Count-1;
			// The column is rounded to the nearest character boundary; for example, x = 20, s = 2
			// and w = 6 give 3 + startC.
			this.caretC = (int) System.Math.Round((e.X-s)/w)+this.startC;
			if (this.caretC < 0) this.caretC = 0;
			if (this.caretC > ((line)this.buffer[this.caretR]).len)
			{
				this.caretC = ((line)this.buffer[caretR]).len;
				if (this.caretC < this.startC)
				{
					this.startC = caretC>0?caretC-1:0;
					this.Invalidate();
					fNoScroll = false;
				}
			}
			SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			if (fNoScroll)
			{
				this.Invalidate(new Rectangle(this.ClientSize.Width-3,0,3,this.ClientSize.Height));
			}
			this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
			selEndC = caretC;
            selEndR = caretR;
            if (selEndC == selStartC && selEndR == selStartR)
            {
				if (this.IsSelected)
					this.Invalidate();
				this.IsSelected = false;
                return;
            }
			this.IsSelected=true;
            int swap;
            if (selEndR < selStartR || (selEndR == selStartR && selEndC < selStartC))
            {
                swap = selEndR;
                selEndR = selStartR;
                selStartR = swap;

                swap = selEndC;
                selEndC = selStartC;
                selStartC = swap;
            }
        }

		/// <summary>
		/// Places the caret at the tapped point, clamped to the last row and that row's end, and
		/// records it as the drag anchor.
		/// </summary>
		private void SrcEditorForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// only the left button selects (the device had no other, and no hovering)
			if (e.Button != MouseButtons.Left) return;
			this.fNoScroll = true;
			this.caretR = e.Y/this.fontHeight+startR;
			if (this.caretR >= this.buffer.Count) this.caretR = this.buffer.Count-1;
			this.caretC = (int) System.Math.Round((e.X-s)/w)+this.startC;
			if (this.caretC > ((line)this.buffer[this.caretR]).len)
			{
				this.caretC = ((line)this.buffer[caretR]).len;
				if (this.caretC < this.startC)
				{
					this.startC = caretC>0?caretC-1:0;
					this.Invalidate();
					fNoScroll = false;
				}
			}
			SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
            selStartC = caretC;
            selStartR = caretR;
		}

		/// <summary>
		/// Tracks the drag end; negative offsets are clamped before the scroll origin is added, and
		/// the whole form repaints so the highlight follows.
		/// </summary>
		private void SrcEditorForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            if (selStartC == -1 || e.Button != MouseButtons.Left)
                return;
			this.fNoScroll = true;
			this.caretR = e.Y/this.fontHeight;
			if (this.caretR < 0) this.caretR = 0;
			this.caretR += startR;
			if (this.caretR >= this.buffer.Count) this.caretR = this.buffer.Count-1;
			this.caretC = (int) System.Math.Round((e.X-s)/w);
			if (this.caretC < 0) this.caretC = 0;
			this.caretC += this.startC;
			if (this.caretC > ((line)this.buffer[this.caretR]).len)
			{
				this.caretC = ((line)this.buffer[this.caretR]).len;
				if (this.caretC < this.startC)
				{
					this.startC = caretC>0?caretC-1:0;
					this.Invalidate();
					fNoScroll = false;
				}
			}
			SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
            selEndC = caretC;
            selEndR = caretR;
			this.Invalidate();
		}

		/// <summary>
		/// The two toolbar buttons replay Home and End through KeyDown.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == this.toolBarButton2)
			{
				this.SrcEditorForm_KeyDown(null,new KeyEventArgs(Keys.Home));
			}
			else if (e.Button == this.toolBarButton3)
			{
				this.SrcEditorForm_KeyDown(null,new KeyEventArgs(Keys.End));
			}
		}

		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The Insert check mark shows insert mode, so before the flag flips it takes the old
		/// overwrite value.
		/// </summary>
		private void Menu_Insert_Click(object sender, System.EventArgs e)
		{
			this.Menu_Insert.Checked = this.fOverwrite;
			this.fOverwrite = !this.fOverwrite;
		}

		private void Menu_Navigation_Click(object sender, System.EventArgs e)
		{
			this.Menu_Navigation.Checked = !this.fNavMode;
			this.fNavMode = !this.fNavMode;
		}

		/// <summary>
		/// Files named with the "untitled" prefix go through Save As instead of being written in
		/// place.
		/// </summary>
		private void Menu_Save_Click(object sender, System.EventArgs e)
		{
			if (this.filename.StartsWith("untitled"))
			{
				this.Menu_SaveAs_Click(null,null);
				return;
			}
			SaveFile();
		}
		/// <summary>
		/// Rebuilds the Windows submenu from the keys of the main form's window table; every item
		/// is handled by the main form.
		/// </summary>
		public void UpdateWindowsMenu()
		{
			Menu.MenuItemCollection l1 = MainMenu_Windows.MenuItems;
			l1.Clear();
			foreach(String st in this.mainform.Windows.Keys)
			{
				MenuItem m = new MenuItem();
				m.Click += new System.EventHandler(this.mainform.MainMenu_Windows_Item_Click);
				m.Text = st;
				l1.Add(m);
			}
		}
		private void Menu_Close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Asks for a path with three filters; a null Filename means the dialog was cancelled.
		/// Otherwise the form is re-keyed in the main form's window table under the new name, the
		/// menus are refreshed, and the file is saved.
		/// </summary>
		private void Menu_SaveAs_Click(object sender, System.EventArgs e)
		{
			FileChooseForm dlg = new FileChooseForm();
			dlg.filetypes = new FileChooseForm.filetype[3];
			dlg.filetypes[0].name = "Source Files";
			dlg.filetypes[0].mask = new String[1]{"*.cs"};
			dlg.filetypes[1].name = "Text Files";
			dlg.filetypes[1].mask = new String[1]{"*.txt"};
			dlg.filetypes[2].name = "All Files";
			dlg.filetypes[2].mask = new String[1]{"*.*"};
			dlg.Mode = FileChooseForm.FileChooseMode.fcmSaveAs;
			dlg.ShowDialog();
			dlg.Dispose();
			if (dlg.Filename == null)
				return;
			this.mainform.Windows.Remove(this.filename);
			this.filename = dlg.Filename;
			this.Text = this.filename;
			this.mainform.Windows.Add(this.filename, this);
			this.mainform.UpdateWindowsMenu();
			this.SaveFile();
			return;
		}

		/// <summary>
		/// Unhooks the input panel handler and brings the main form back.
		/// </summary>
		private void SrcEditorForm_Closed(object sender, System.EventArgs e)
		{
			this.inputPanel1.EnabledChanged -= new System.EventHandler(this.inputPanel1_EnabledChanged);
			this.mainform.Show();
		}

		/// <summary>
		/// With unsaved changes, Yes saves and cancels the close if changed is still set
		/// afterwards, for example when the save failed; Cancel always cancels; No closes without
		/// saving. Only a close that goes ahead removes the form from the window table.
		/// </summary>
		private void SrcEditorForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.changed == true)
			{
				DialogResult res;			
				if ((res=MessageBox.Show("Save changes?",this.filename, MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question ,MessageBoxDefaultButton.Button1)) == DialogResult.Yes)
				{
					this.Menu_Save_Click(null,null);
					if (this.changed)
					{
						e.Cancel = true;
					}
				}
				else if (res == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}
			if (e.Cancel)
				return;
			this.mainform.Windows.Remove(this.filename);
			this.mainform.UpdateWindowsMenu();
		}

		/// <summary>
		/// LostFocus destroys the caret, so it is recreated and placed here each time the form
		/// gains focus.
		/// </summary>
		private void SrcEditorForm_GotFocus(object sender, System.EventArgs e)
		{
			IntPtr hwnd = GetHWnd(this);
			CreateCaret(hwnd,IntPtr.Zero,2,fontHeight);
			SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			ShowCaret(hwnd);
		}

		private void SrcEditorForm_LostFocus(object sender, System.EventArgs e)
		{
			DestroyCaret();
		}

		/// <summary>
		/// Paste is enabled only when Unicode text is on the clipboard, and Cut and Copy only with
		/// a selection.
		/// </summary>
		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			if (IsClipboardFormatAvailable(ClipboardFormats.CF_UNICODETEXT))
			{
				this.Context_Paste.Enabled = true;
			}
			else
			{
				this.Context_Paste.Enabled = false;
			}
			if (IsSelected)
			{
				this.Context_Cut.Enabled = true;
				this.Context_Copy.Enabled = true;
			}
			else
			{
				this.Context_Cut.Enabled = false;
				this.Context_Copy.Enabled = false;
			}
		}
		/// <summary>
		/// Reformat step: advances i to the next row, strips leading tabs and spaces, and
		/// re-indents with one space per level, recursing for if, for, while and "{". It returns
		/// false at the end of the buffer or after a closing brace, which stops the enclosing
		/// block. With flag set, a brace following for or if is placed at the outer level, e.g.
		/// "for" at 0 then "{" at 0 with the body at 1.
		/// </summary>
		private bool IndentStatement(int level, ref int i, bool flag)
		{
			int skip = 0;
			if (++i == this.buffer.Count)
				return false;
			String st = new String(((line)buffer[i]).data,0,((line)buffer[i]).len);
			st = st.TrimStart("\t ".ToCharArray());
			if (st.StartsWith("}") && level > 0)
			{
				level--;
				skip = 1;
			}
			else if (st.StartsWith("{") && level > 0 )
			{
				if (flag) level--;
			}
			// The total width is the length plus level, so exactly level spaces are added.
			String st2 = st.PadLeft(st.Length+level,' ');
			buffer[i] = new line(st2);
			if (st.StartsWith("if"))
				return IndentIf(level,ref i);
			if (st.StartsWith("for") || st.StartsWith("while"))
				return IndentStatement(level+1,ref i,true);
			if (st.StartsWith("{"))
				return IndentBlock(level, ref i);
			if (skip == 1)
				return false;
			return true;
		}
		/// <summary>
		/// Indents statements one level deeper until one returns false, at a closing brace or the
		/// end of the buffer.
		/// </summary>
		private bool IndentBlock(int level, ref int i)
		{
			while(IndentStatement(level+1,ref i,false));
			return true;
		}
		/// <summary>
		/// Indents the if body one level deeper, then checks the following row: an else is aligned
		/// with the if and its body indented, while any other row is handed back by stepping i back
		/// one.
		/// </summary>
		private bool IndentIf(int level, ref int i)
		{
			if (!IndentStatement(level+1,ref i, true))
				return false;
			if (++i == this.buffer.Count) return false;
			String st = new String(((line)buffer[i]).data,0,((line)buffer[i]).len);
			st = st.TrimStart("\t ".ToCharArray());
			if (st.StartsWith("else"))
			{
				String st2 = st.PadLeft(st.Length+level,' ');
				buffer[i] = new line(st2);
				return IndentStatement(level+1,ref i, true);
			}
			else
			{
				i--;
			}
			return true;
		}
		private void Menu_Reformat_Click(object sender, System.EventArgs e)
		{
			// Starts at -1 because IndentStatement increments i before reading a row.
			int i=-1;
			while(IndentStatement(0,ref i, false));
			this.Invalidate();
			return;
		}
		/// <summary>
		/// Keeps the text before selStart on the first row and after selEnd on the last, removes
		/// the rows in between, and splits st at line breaks into new rows. The caret ends up right
		/// after the inserted text, and the selection is cleared.
		/// </summary>
		private void ReplaceSelected(String st)
		{
			String start = new String(((line)this.buffer[selStartR]).data,0,selStartC);
			String end = new String(((line)this.buffer[selEndR]).data,selEndC,((line)this.buffer[selEndR]).len-selEndC);
			// The appended "\n" makes ReadLine return at least one line: "" gives a single empty
			// line, while "\r\n" gives two and so splits the row.
			StringReader sr = new StringReader(st + "\n");
			this.buffer[selStartR] = new line(start + sr.ReadLine());
			int loc = selStartR;
			for(int i=selStartR+1; i<=selEndR; i++)
			{
				// Removing at the same index each time drops every selected row after the first.
				buffer.RemoveAt(selStartR+1);
			}
			while((st = sr.ReadLine()) != null)
			{
                buffer.Insert(++loc, new line(st));
            }
            // The row here was just built from a string, so its data array holds exactly its
            // characters.
            this.buffer[loc] = new line(new String(((line)this.buffer[loc]).data)+end);
			this.caretC = ((line)this.buffer[loc]).len-end.Length;
			this.caretR = loc;
            selStartC = -1;
		    IsSelected = false;
			SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
			this.Invalidate();
		}

		/// <summary>
		/// Collects the selected text with "\r\n" between rows, puts it on the clipboard, and then
		/// removes it through ReplaceSelected.
		/// </summary>
		private void Context_Cut_Click(object sender, System.EventArgs e)
		{
			String st = "";
			for(int i=selStartR; i<=selEndR; i++)
			{
				int f = (i!=selStartR)?0:selStartC;
				int len = (i==selEndR)?(selEndC-f):(((line)this.buffer[i]).len-f);
				st+=new String(((line)this.buffer[i]).data,f, len);
				if (i != selEndR)
					st+="\r\n";
			}
			OpenNETCF.Windows.Forms.Clipboard.SetClipboardText(st);
			this.ReplaceSelected("");
			this.changed = true;
			this.Invalidate();
		}

		private void Context_Copy_Click(object sender, System.EventArgs e)
		{
			String st = "";
			for(int i=selStartR; i<=selEndR; i++)
			{
				int f = (i!=selStartR)?0:selStartC;
				int len = (i==selEndR)?(selEndC-f):(((line)this.buffer[i]).len-f);
				st+=new String(((line)this.buffer[i]).data,f, len);
				if (i != selEndR)
					st+="\r\n";
			}
			OpenNETCF.Windows.Forms.Clipboard.SetClipboardText(st);
		}

		/// <summary>
		/// Replaces the selection if there is one; otherwise it splices the clipboard text in at
		/// the caret the same way ReplaceSelected does, leaving the caret where it was.
		/// </summary>
		private void Context_Paste_Click(object sender, System.EventArgs e)
		{
			String txt = OpenNETCF.Windows.Forms.Clipboard.GetClipboardText();
			if (this.IsSelected)
			{
				this.ReplaceSelected(txt);
				this.changed = true;
				this.Invalidate();
				return;
			}
			StringReader sr = new StringReader(txt + "\n");
			
			String end = new String(((line)this.buffer[caretR]).data,caretC,((line)this.buffer[caretR]).len-caretC);
			this.buffer[caretR] = new line(new String(((line)this.buffer[caretR]).data,0,caretC) + sr.ReadLine());
			int loc = caretR;
			while((txt = sr.ReadLine()) != null)
			{
				buffer.Insert(++loc, new line(txt));
			}
			this.buffer[loc] = new line(new String(((line)this.buffer[loc]).data)+end);
			this.changed = true;
			this.Invalidate();
		}

		/// <summary>
		/// Shows the outline dialog modally, then scrolls so its chosen row (lnum) is at the top,
		/// with the caret at column 0 of that row.
		/// </summary>
		private void Menu_Outline_Click(object sender, System.EventArgs e)
		{
			OutlineForm dlg = new OutlineForm();
			dlg.editorfrm = this;
			dlg.ShowDialog();
			this.startR = dlg.lnum;
			this.caretR = this.startR;
			this.caretC = 0;
			SetCaretPos((int)((caretC-startC)*w+s),(caretR-startR)*fontHeight);
			this.Menu_Position.Text = String.Format("{0}:{1}", caretR+1, caretC+1);
			this.Invalidate();
			dlg.Dispose();
		}
	}
}
