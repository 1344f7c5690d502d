// Plain stand-in for the device's soft keyboard (Microsoft.WindowsCE.Forms.InputPanel); this
// machine has a real keyboard, so the panel never changes state.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
#pragma warning disable 67
		public event EventHandler EnabledChanged;
#pragma warning restore 67
	}
}
