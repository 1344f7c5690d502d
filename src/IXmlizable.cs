using System.Xml;

namespace PCSharpIDE {
	/// <summary>
	/// Describes a class that can be saved in an xml format
	/// </summary>
	public interface IXMLizable {
		/// <summary>
		/// Converts an instance to an xml element
		/// </summary>
		XmlElement ToXml(XmlDocument doc);
	}
}
