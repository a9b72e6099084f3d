/*
 * XML record holding the two card ids of a fusion pair.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Fusion : XmlObject
	{
		public Fusion ()
		{
		}
		
		public int fuseCard1ID { get; set; }
		public int fuseCard2ID { get; set; }
	}
}
