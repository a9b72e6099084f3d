/*
 * XML record of a unit trait: its TraitID and Icon name.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class UnitTrait : XmlObject
	{
		public string TraitID;
		public string Icon;

		public UnitTrait ()
		{
		}
	}
}
