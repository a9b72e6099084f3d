/*
 * Holds the Scene, Event and Value strings of a tutorial trigger.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class TutorialTrigger : XmlObject
	{
		public TutorialTrigger ()
		{
		}

		public string Scene { get; set; }
		public string Event { get; set; }
		public string Value { get; set; }
	}
}
