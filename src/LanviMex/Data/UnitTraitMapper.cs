using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds UnitTrait objects from XML, one per "unit_trait" child of the document root.
	/// </summary>
	public class UnitTraitMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("unit_trait")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		public XmlObject Map (XmlElement element) {
			return new UnitTrait () {
				TraitID = element.NodeToString("traitID"),
				Name = element.NodeToString("name"),
				Icon = element.NodeToString("icon"),
			};
		}
	}
}
