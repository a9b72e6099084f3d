/*
 * One skill type loaded as an XmlObject, carrying the asset names used to show it (icon, sound,
 * actor and target animations, projectile), a ShortDesc, a sort Order and a Hidden flag, plus a
 * shared set of string constants that name skill ids.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class SkillType : XmlObject
	{
		public string SkillTypeID { get; set; }
		public string Anim { get; set; }
		public string Icon { get; set; }
		public int Order { get; set; }
		public string Sound { get; set; }
		public string ShortDesc { get; set; }
		public string TargetAnim { get; set; }
		public string ActorAnim { get; set; }
		public string Projectile { get; set; }

		public bool Hidden { get; set; }

		/// <summary>
		/// All of these are compile-time constants, so any code comparing a skill id against them
		/// must match these exact lowercase spellings.
		/// </summary>
		public const string QUEST_PROGRESS = "quest";

		public const string COMMANDER_MESSAGE = "commanderMessage";
		/// <summary>
		/// ATTACK's value is the digit string "0", not a word, so it matches only an id written
		/// exactly as "0".
		/// </summary>
		public const string ATTACK = "0";
		public const string RALLY = "rally";
		public const string RALLY_ALL = "rallyall";
		public const string ATTACK_BOOST = "attackboost";
		public const string STRIKE = "strike";
		public const string SLOW = "slow";
		public const string FAST = "fast";
		public const string ARMORED = "armored";
		public const string WEAKEN = "weaken";
		public const string WEAKEN_ALL = "weakenall";
		public const string BERSERK = "berserk";
		public const string PIERCE = "pierce";
		public const string COUNTER = "counter";
		public const string POISON = "poison";
		public const string POISON_STATUS = "poisonstatus";
		public const string BARRIER = "barrier";
		public const string BARRIER_ALL = "barrierall";
		public const string INVIGORATE = "invigorate";
		public const string OUTLAST = "outlast";
		public const string HEAL = "heal";
		public const string HEAL_ALL = "healall";
		public const string HEALTH_BOOST = "healthboost";
		public const string LEECH = "leech";
		public const string INSPIRE = "inspire";
		public const string SHRAPNEL = "shrapnel";
		public const string HIJACK = "hijack";
		public const string BODYGUARD = "bodyguard";
		public const string GIVE = "give";
		/// <summary>
		/// The constant name SKILL_BOOST and its value "skill_value" differ; search by the value
		/// when matching data.
		/// </summary>
		public const string SKILL_BOOST = "skill_value";
		public const string NIMBUS = "nimbus";
		/// <summary>
		/// NONE_STRING is the text "none", a different value from string.Empty.
		/// </summary>
		public const string NONE_STRING = "none";

		public SkillType()
		{
		}
	}
}
