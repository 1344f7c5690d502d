/*
 * Represents a project as a tree node holding a name, a string property table and child target
 * nodes, and converts it to and from a "project" XML element. ToXml writes properties with
 * backslashes turned into forward slashes and then each child's own XML. FromXml reverses this,
 * restoring backslashes, rebuilding targets and choosing the default target by name.
 */
namespace PCSharpIDE
{
	using System;
	using System.Xml;
	using System.Collections;
	using System.Windows.Forms;
	using Microsoft.Win32;

	public class ProjectInfo : TreeNode, IXMLizable
	{
		string name;
		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
				// The tree label adds a suffix, so "Demo" shows as "Demo [project]".
				this.Text = value + " [project]";
			}
		}

		public TargetInfo DefaultTarget;
		public System.Collections.Hashtable Props;

		public ProjectInfo() 
			: base()
		{
			this.Props = new Hashtable();
		}

		public ProjectInfo(string n) : base()
		{
			this.Props = new Hashtable();
			this.Name = n;
		}

		public XmlElement ToXml(XmlDocument doc)
		{
			XmlElement projectEl = doc.CreateElement("project");

			projectEl.SetAttribute("name", this.name);
			if(this.DefaultTarget != null)
			{
				projectEl.SetAttribute("default", this.DefaultTarget.Name);
			}

			XmlElement propEl;
			foreach(string key in this.Props.Keys)
			{
				propEl = doc.CreateElement("property");
				propEl.SetAttribute("name", key);
				// Every property value must be a string, or this cast throws.
				propEl.SetAttribute("value", ((string)this.Props[key]).Replace("\\", "/"));

				projectEl.AppendChild(propEl);

			}

			// Each child node must implement IXMLizable, or the loop's cast throws.
			foreach(IXMLizable so in this.Nodes)
			{
				projectEl.AppendChild(so.ToXml(doc));
			}

			return projectEl;
		}

		public static IXMLizable FromXml(XmlElement el)
		{
			ProjectInfo project = new ProjectInfo(el.GetAttribute("name"));

			// GetElementsByTagName matches property elements at any depth below this element.
			foreach(XmlElement e in el.GetElementsByTagName("property"))
			{
				// Hashtable.Add throws if two properties share a name.
				project.Props.Add(e.GetAttribute("name"), e.GetAttribute("value").Replace("/", "\\"));
			}

			foreach(XmlElement e in el.GetElementsByTagName("target"))
			{
				project.Nodes.Add(TargetInfo.FromXml(e));
			}

			string def = el.GetAttribute("default");
			// The first target with a matching name wins, and with no match DefaultTarget stays
			// null.
			foreach(TargetInfo ti in project.Nodes)
			{
				if(ti.Name == def)
				{
					project.DefaultTarget = ti;
					break;
				}
			}

			return project;
		}

	}
}
