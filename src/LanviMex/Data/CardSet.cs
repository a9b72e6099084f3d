/*
 * XML record for a card set with an Icon name and a Visible flag.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class CardSet : XmlObject
	{
		public CardSet ()
		{
		}

		public string Icon { get; set; }
		public bool Visible { get; set; }
	}
}
