using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds Combo objects from XML, one per "combo" child of the document root.
	/// </summary>
	public class ComboMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("combo")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		/// <summary>
		/// startTime is in game-time seconds; a missing one reads 0, so the combo is always on.
		/// </summary>
		public XmlObject Map (XmlElement element) {
			return new Combo () {
				resultCardID = element.NodeToInt("resultCardID"),
				comboCard1ID = element.NodeToInt("comboCard1ID"),
				comboCard2ID = element.NodeToInt("comboCard2ID"),
				startTime = element.NodeToInt("startTime"),
			};
		}
	}
}
