/*
 * Holds a tutorial's steps, created empty with a private setter, and an ABTest string.
 */
using System.Collections.Generic;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Tutorial : XmlObject
	{
		public Tutorial ()
		{
			Steps = new List<TutorialStep> ();
		}

		public List<TutorialStep> Steps { get; private set; }
		public string ABTest { get; set; }
	}
}
