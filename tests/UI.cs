using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCSharpIDE.Tests
{
	/// <summary>
	/// Reaches the forms' private controls and handlers, and answers the dialogs they open.
	/// </summary>
	static class UI
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, All).GetValue(o);
		}

		public static void Set(object o, string field, object value)
		{
			o.GetType().GetField(field, All).SetValue(o, value);
		}

		public static void Call(object o, string handler, EventArgs e = null)
		{
			o.GetType().GetMethod(handler, All).Invoke(o, new object[] { null, e ?? EventArgs.Empty });
			Check();
		}

		static Exception failure;

		/// <summary>
		/// Throws what went wrong in a dialog's answer, once that dialog is closed.
		/// </summary>
		public static void Check()
		{
			Exception e = failure;
			failure = null;
			if (e != null) throw new Exception("in a dialog", e);
		}

		/// <summary>
		/// When the next form of type T shows, runs act on it and closes it.
		/// </summary>
		public static void OnDialog<T>(Action<T> act) where T : Form
		{
			OnForm(f => f is T, f => { act((T)f); f.Close(); });
		}

		/// <summary>
		/// When the next message box shows, notes its text and clicks the button named answer.
		/// </summary>
		public static void Answer(string answer, Action<string> text = null)
		{
			OnForm(f => f.GetType().Name == "MessageBoxForm", f => {
				if (text != null) text(Get<string>(f, "msgbox_text"));
				foreach (Control c in f.Controls)
					if (c is Button && c.Text.Replace("&", "") == answer) ((Button)c).PerformClick();
			});
		}

		static void OnForm(Predicate<Form> match, Action<Form> act)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form f in Application.OpenForms)
					if (f.Visible && match(f)) {
						timer.Dispose();
						try {
							act(f);
						} catch (Exception e) {
							failure = e;
							f.Close();
						}
						return;
					}
			};
			timer.Start();
		}

		/// <summary>
		/// A main window as Main starts it, on an optional project file.
		/// </summary>
		public static MainForm Start(string project = null)
		{
			MainForm main = new MainForm();
			main.filename = project;
			main.Show();
			return main;
		}
	}

	/// <summary>
	/// A test with a fresh folder of its own, deleted after it.
	/// </summary>
	public abstract class InTempDir : IDisposable
	{
		protected readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		protected InTempDir()
		{
			Directory.CreateDirectory(dir);
		}

		public virtual void Dispose()
		{
			Directory.Delete(dir, true);
		}

		protected string Write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}
	}
}
