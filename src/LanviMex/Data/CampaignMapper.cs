using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds Campaign objects from XML, one per "campaign" child of the document root.
	/// </summary>
	public class CampaignMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("campaign")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		/// <summary>
		/// Each "mission" child holds one mission ID, in play order.
		/// </summary>
		public XmlObject Map (XmlElement element) {
			Campaign campaign = new Campaign () {
				ID = element.NodeToInt("id"),
				Name = element.NodeToString("name"),
				Missions = new List<int> (),
				CampaignReq = element.NodeToInt("campaignReq"),
				BoardID = element.NodeToInt("boardID"),
				LocationName = element.NodeToString("locationName"),
				TerrainImage = element.NodeToString("terrainImage"),
				FrameImage = element.NodeToString("frameImage"),
				BackgroundImage = element.NodeToString("backgroundImage"),
				SkyImage = element.NodeToString("skyImage"),
				BundleID = element.NodeToInt("bundleID"),
			};
			foreach (XmlNode node in element.SelectNodes("mission")) {
				campaign.Missions.Add(node.InnerText.ToInt());
			}
			return campaign;
		}
	}
}
