/*
 * Describes one highlighted element by Tag, with its Order, OnTap and OnDrag values, a DragTarget,
 * a Delay and a highlight toggle.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class TutorialHighlight : XmlObject
	{
		public TutorialHighlight ()
		{
		}

		public string Tag { get; set; }
		public int Order { get; set; }
		public string OnTap { get; set; }
		public string OnDrag { get; set; }
		public string DragTarget { get; set; }
		public float Delay { get; set; }
		public bool ShowHighlight { get; set; }
	}
}
