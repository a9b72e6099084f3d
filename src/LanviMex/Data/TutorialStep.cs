/*
 * One tutorial step: a Trigger, a Message, lists of arrows, highlights and tag strings to
 * unhighlight, an Action, and three tracking fields. The constructor sets none of them, so each
 * list is null until assigned.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class TutorialStep : XmlObject
	{
		public TutorialStep ()
		{
		}

		public TutorialTrigger Trigger { get; set; }
		public TutorialMessage Message { get; set; }
		public List<TutorialArrow> Arrows { get; set; }
		public List<TutorialHighlight> Highlights { get; set; }
		public List<string> Unhighlights { get; set; }
		public TutorialAction Action { get; set; }

		public string TrackingDescription { get; set; }
		public string TrackingStep { get; set; }
		public bool TrackingFinal { get; set; }
	}
}
