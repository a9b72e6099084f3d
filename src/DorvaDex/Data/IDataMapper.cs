using System.Collections.Generic;
using System.Xml;

namespace DorvaDex.Data
{
	/// <summary>
	/// Builds data objects from an XML document, or one object from one element.
	/// </summary>
	public interface IDataMapper
	{
		List<XmlObject> Map(XmlDocument doc);
		XmlObject Map(XmlElement element);
	}
}
