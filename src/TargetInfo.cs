/*
 * Shows a named target as a tree node whose child nodes are its actions, and saves it to or loads
 * it from a "target" XML element. ToXml writes each child action's element in node order, while
 * FromXml rebuilds the node from the element's child elements.
 */
using System.Windows.Forms;
using System.Xml;

namespace PCSharpIDE
{
    /// <summary>
    /// Represents a target and its contained actions
    /// </summary>
    public class TargetInfo : TreeNode, IXMLizable
    {
        private string name;
        public string Name {
            get { return name; }
            set { 
                name = value;
                // The visible label follows the name, so "build" shows as "build [target]".
                this.Text = value + " [target]";
            }
        }

        public TargetInfo() { }
        public TargetInfo(string n) { this.Name = n; }

        #region Public Functions

        public XmlElement ToXml(XmlDocument doc) {
            XmlElement ret = doc.CreateElement("target");
            ret.SetAttribute("name", name);
            
            XmlElement el, args;
            // Every child node must be an ActionInfo, or the cast in this loop throws.
            foreach (ActionInfo ai in this.Nodes) {
                el = ai.ToXml(doc);
                // Each compile argument becomes an "arg" child, placed after whatever the action's
                // own ToXml wrote.
                if (ai is CompileAction)
                    foreach (string s in ((CompileAction)ai).CArgs) {
                        args = doc.CreateElement("arg");
                        args.SetAttribute("value", s);
                        el.AppendChild(args);
                    }
                ret.AppendChild(el);
            }
            
            return ret;
        }

        public static TargetInfo FromXml(XmlElement el) {
            
            TargetInfo info = new TargetInfo(el.GetAttribute("name"));
            ActionInfo act;
            foreach (XmlElement action in el.ChildNodes)
                if ((act = ActionInfo.FromXml(action)) != null)
                    info.Nodes.Add(act);
            
            return info;
        }

        #endregion

    }
}
