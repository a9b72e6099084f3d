/*
 * Plain XML record pairing a level and rarity with Salvage, SPCost and FusionLevel numbers.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class CardLevel : XmlObject
	{
		public CardLevel ()
		{
		}

		public int Level { get; set; }
		public int Rarity { get; set; }
		public int Salvage { get; set; }
		public int SPCost { get; set; }
		public int FusionLevel { get; set; }
	}
}
