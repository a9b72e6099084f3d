using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds CardSet objects from XML, one per "card_set" child of the document root.
	/// </summary>
	public class CardSetMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("card_set")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		public XmlObject Map (XmlElement element) {
			return new CardSet () {
				ID = element.NodeToInt("id"),
				Name = element.NodeToString("name"),
				Icon = element.NodeToString("icon"),
				Visible = element.NodeToBool("visible"),
			};
		}
	}
}
