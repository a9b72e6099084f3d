/*
 * XML record for a campaign: a list of mission ints, CampaignReq, a board id, image names for
 * location, terrain, frame, background and sky, and a bundle id.
 */
using System.Collections.Generic;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Campaign : XmlObject
	{
		public List <int> Missions;
		public int CampaignReq;
		public int BoardID;
		public string LocationName;
		public string TerrainImage;
		public string FrameImage;
		public string BackgroundImage;
		public string SkyImage;
		public int BundleID;

		public Campaign()
		{
		}
	}
}
