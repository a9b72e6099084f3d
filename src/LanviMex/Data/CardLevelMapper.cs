using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds CardLevel objects from XML, one per "card_level" child of the document root.
	/// </summary>
	public class CardLevelMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("card_level")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		/// <summary>
		/// A missing fusionLevel reads 0, which CardManager fills from the row before.
		/// </summary>
		public XmlObject Map (XmlElement element) {
			return new CardLevel () {
				Level = element.NodeToInt("level"),
				Rarity = element.NodeToInt("rarity"),
				Salvage = element.NodeToInt("salvage"),
				SPCost = element.NodeToInt("spCost"),
				FusionLevel = element.NodeToInt("fusionLevel"),
			};
		}
	}
}
