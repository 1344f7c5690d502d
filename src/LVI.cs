using System.Windows.Forms;

namespace PCSharpIDE
{
    /// <summary>
    /// A list view item that remembers a line number
    /// </summary>
    public class LVI : ListViewItem
    {
        public int tag;

        public LVI(string text) : base(text) { }
    }
}
