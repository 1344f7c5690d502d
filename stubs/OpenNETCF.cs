// Stand-in for the parts of the OpenNETCF library that the IDE calls (clipboard text, the
// clipboard format enum, and starting and waiting for a process). It hands on to Mono's
// System.Windows.Forms.Clipboard and System.Diagnostics.Process.
using System;
using System.Collections;
using System.Diagnostics;

namespace OpenNETCF.Windows.Forms
{
	public enum ClipboardFormats
	{
		CF_UNICODETEXT = 13
	}

	public class Clipboard
	{
		public static void SetClipboardText(string text)
		{
			System.Windows.Forms.Clipboard.SetText(text);
		}

		public static string GetClipboardText()
		{
			return System.Windows.Forms.Clipboard.GetText();
		}
	}
}

namespace OpenNETCF.WinAPI
{
	public class Core
	{
		static Hashtable processes = new Hashtable();

		/// <summary>
		/// Starts app with args and returns its handle; throws when it cannot start.
		/// The device's backslashes become slashes, since Mono reads a backslash in args as an escape.
		/// </summary>
		public static IntPtr CreateProcess(string app, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo(app.Replace('\\', '/'), args.Replace('\\', '/'));
			info.UseShellExecute = false;
			Process p = Process.Start(info);
			IntPtr handle = new IntPtr(p.Id);
			lock (processes) processes[handle] = p;
			return handle;
		}

		/// <summary>
		/// Waits for the process behind handle; uint.MaxValue waits without a limit.
		/// Returns 0 when it has ended, 0x102 on timeout.
		/// </summary>
		public static int WaitForSingleObject(IntPtr handle, uint ms)
		{
			Process p;
			lock (processes) p = (Process)processes[handle];
			if (p == null) return 0;
			if (ms == uint.MaxValue) p.WaitForExit();
			else if (!p.WaitForExit((int)Math.Min(ms, int.MaxValue))) return 0x102;
			lock (processes) processes.Remove(handle);
			return 0;
		}
	}
}
