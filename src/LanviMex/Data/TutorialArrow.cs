/*
 * Places a tutorial arrow at an ObjectID and Position, with a Delay, X and Y offsets and a
 * highlight toggle.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class TutorialArrow : XmlObject
	{
		public TutorialArrow ()
		{
		}

		public string ObjectID { get; set; }
		public string Position { get; set; }
		public float Delay { get; set; }
		public float OffsetX { get; set; }
		public float OffsetY { get; set; }
		public bool ShowHighlight { get; set; }
	}
}
