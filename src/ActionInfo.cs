using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace PCSharpIDE
{
    /// <summary>
    /// Represents one action of a target; its Args are the attributes of its xml element
    /// </summary>
    public class ActionInfo : TreeNode, IXMLizable
    {
        public Hashtable Args = new Hashtable();
        // element name, and the argument that names the action in the tree
        private string element, key;

        protected ActionInfo(string element, string key)
        {
            this.element = element;
            this.key = key;
            Args[key] = "";
        }

        /// <summary>
        /// Shows the action's main argument in the tree
        /// </summary>
        public void UpdateText()
        {
            this.Text = Args[key] + " [" + element + "]";
        }

        #region Public Functions

        public virtual XmlElement ToXml(XmlDocument doc) {
            XmlElement ret = doc.CreateElement(element);
            foreach (string name in Args.Keys)
                ret.SetAttribute(name, (string)Args[name]);
            return ret;
        }

        public static ActionInfo FromXml(XmlElement el) {
            ActionInfo info;
            if (el.Name == "delete")
                info = new DelAction();
            else if (el.Name == "compile")
                info = new CompileAction(false);
            else
                return null;

            foreach (XmlAttribute attr in el.Attributes)
                info.Args[attr.Name] = attr.Value;
            info.ReadChildren(el);
            info.UpdateText();
            return info;
        }

        #endregion

        /// <summary>
        /// Reads what the element holds beside its attributes
        /// </summary>
        protected virtual void ReadChildren(XmlElement el) { }
    }
}
