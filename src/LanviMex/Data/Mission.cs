/*
 * XML record for a mission: enemy name, enemy health as text, commander id and level, EnergyReq,
 * and intro and outro speeches.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Mission : XmlObject
	{
		public string EnemyName;
		public string EnemyHealth;
		public int CommanderID;
		public int CommanderLevel;
		public int EnergyReq;
		public Speech IntroSpeech;
		public Speech OutroSpeech;

		public Mission()
		{
		}
	}
}
