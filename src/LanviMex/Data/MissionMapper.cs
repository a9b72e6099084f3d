using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds Mission objects from XML, one per "mission" child of the document root.
	/// </summary>
	public class MissionMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("mission")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		public XmlObject Map (XmlElement element) {
			return new Mission () {
				ID = element.NodeToInt("id"),
				EnemyName = element.NodeToString("enemyName"),
				EnemyHealth = element.NodeToString("enemyHealth"),
				CommanderID = element.NodeToInt("commanderID"),
				CommanderLevel = element.NodeToInt("commanderLevel"),
				EnergyReq = element.NodeToInt("energyReq"),
				IntroSpeech = MapSpeech(element["introSpeech"]),
				OutroSpeech = MapSpeech(element["outroSpeech"]),
			};
		}

		/// <summary>
		/// A missing speech element gives null: the mission has no such speech.
		/// </summary>
		private Speech MapSpeech (XmlElement element) {
			if (element == null)
				return null;
			Speech speech = new Speech ();
			foreach (XmlNode node in element.SelectNodes("line")) {
				speech.Lines.Add(new SpeechLine () {
					Picture = node.NodeToString("picture"),
					BundleID = node.NodeToInt("bundleID"),
					IsEnemy = node.NodeToBool("isEnemy"),
					Text = node.NodeToString("text"),
				});
			}
			return speech;
		}
	}
}
