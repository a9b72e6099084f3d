/*
 * Text spoken by a tutorial Character at a Position, with vertical offsets for the character and
 * its speech bubble, transition-in and transition-out names, a Delay and a BundleID.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class TutorialMessage : XmlObject
	{
		public TutorialMessage ()
		{
		}

		public string Text { get; set; }
		public string Character { get; set; }
		public string Position { get; set; }
		public float OffsetY { get; set; }
		public float SpeechBubbleOffsetY { get; set; }
		public string TransitionIn { get; set; }
		public string TransitionOut { get; set; }
		public float Delay { get; set; }
		public int BundleID { get; set; }
	}
}
