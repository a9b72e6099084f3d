/*
 * XML record for a unit type with a card-back asset and logo.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class UnitType : XmlObject
	{
		public string CardBackAsset;
		public string Logo;

		public UnitType ()
		{
		}
	}
}
