/*
 * Groups an ordered list of SpeechLine entries, created empty by the constructor.
 */
using System.Collections.Generic;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Speech : XmlObject
	{
		public Speech()
		{
			this.Lines = new List<SpeechLine> ();
		}

		public List<SpeechLine> Lines { get; set; }

	}

}
