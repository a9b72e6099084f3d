/*
 * Holds a tutorial action's arguments as string key-value pairs; Args stays null until set.
 */
using System.Collections.Generic;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class TutorialAction : XmlObject
	{
		public TutorialAction ()
		{
		}

		public Dictionary<string, string> Args { get; set; }
	}
}
