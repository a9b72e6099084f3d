/*
 * Turns an XML document into UnitType records: Map(XmlDocument) visits each unit_type child of the
 * root and hands it to Map(XmlElement), which reads id, name, cardBack and logo.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	public class UnitTypeMapper : IDataMapper
	{
		public UnitTypeMapper ()
		{
		}

		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			// A bare name in SelectNodes matches only direct children of the root, so deeper
			// unit_type elements are skipped.
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("unit_type")) {
				list.Add(Map(node as XmlElement) as UnitType);
			}
			return list;
		}
		
		public XmlObject Map (XmlElement element) {
			return new UnitType () {
				ID = element.NodeToInt("id"),
				Name = element.NodeToString("name"),
				CardBackAsset = element.NodeToString("cardBack"),
				Logo = element.NodeToString("logo"),

			};
		}
	}
}
