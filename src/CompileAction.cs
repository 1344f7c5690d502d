/*
 * Turns a compile action to and from its xml element. The output path and any other attributes go
 * through ActionInfo's Args. Each FileSet child node becomes a fileset element holding one include
 * per file, named by the file node's Tag. Reading goes the other way: FromXml copies the
 * attributes and then calls ReadChildren, which collects arg values into CArgs and rebuilds the
 * file sets as child nodes.
 */
using System.Collections;
using System.Xml;

namespace PCSharpIDE
{
    /// <summary>
    /// Compiles the files of its file sets into Args["output"], with CArgs as extra compiler args
    /// </summary>
    public class CompileAction : ActionInfo
    {
        /// <summary>
        /// Holds the values of the element's arg children, in document order.
        /// </summary>
        public ArrayList CArgs = new ArrayList();

        /// <summary>
        /// With withSources the action starts with one empty FileSet. FromXml passes false, so its
        /// sets come only from fileset children.
        /// </summary>
        public CompileAction(bool withSources) : base("compile", "output")
        {
            if (withSources)
                this.Nodes.Add(new FileSet());
        }

        public override XmlElement ToXml(XmlDocument doc) {
            XmlElement ret = base.ToXml(doc);
            XmlElement fs, inc;
            // The foreach casts every child node to FileSet, so Nodes must hold only file sets.
            foreach (FileSet set in this.Nodes) {
                fs = doc.CreateElement("fileset");
                foreach (System.Windows.Forms.TreeNode file in set.Nodes) {
                    inc = doc.CreateElement("include");
                    // The path written is the file node's Tag, not its display text.
                    inc.SetAttribute("name", (string)file.Tag);
                    fs.AppendChild(inc);
                }
                ret.AppendChild(fs);
            }
            return ret;
        }

        /// <summary>
        /// Elements named neither arg nor fileset are ignored.
        /// </summary>
        protected override void ReadChildren(XmlElement el) {
            foreach (XmlElement child in el.ChildNodes) {
                if (child.Name == "arg")
                    CArgs.Add(child.GetAttribute("value"));
                else if (child.Name == "fileset") {
                    FileSet set = new FileSet();
                    // GetElementsByTagName also finds include elements nested deeper inside the
                    // fileset, not just its direct children.
                    foreach (XmlElement inc in child.GetElementsByTagName("include"))
                        set.AddFile(inc.GetAttribute("name"));
                    this.Nodes.Add(set);
                }
            }
        }
    }
}
