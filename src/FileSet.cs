using System.Windows.Forms;

namespace PCSharpIDE
{
    /// <summary>
    /// A set of files; each child node is one file, its path in Text and in Tag
    /// </summary>
    public class FileSet : TreeNode
    {
        public FileSet() : base("[fileset]") { }

        public void AddFile(string path)
        {
            TreeNode file = new TreeNode(path);
            file.Tag = path;
            this.Nodes.Add(file);
        }
    }
}
