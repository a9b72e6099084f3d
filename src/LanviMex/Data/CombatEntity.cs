/*
 * Runtime combat participant keyed by UID, whose sign decides its kind: a positive UID is a card,
 * a negative one a hero, and 0 is neither.
 */
namespace LanviMex.Data
{
	public class CombatEntity
	{
		/// <summary>
		/// Sets only UID and a Health of 0; MaxHealth, Attack and CardID stay 0 and Level stays 1.
		/// </summary>
		public CombatEntity (int UID)
		{
			this.UID = UID;
			this.Health = 0;
		}

		public int UID { get; private set; }

		public int Health {get; set;}

		public int CardID;
		public int MaxHealth;
		
		public int Attack;
		public int AttackBoost;
		public int AttackWeaken;
		
		public int Level = 1;

		public string Name = string.Empty;

		public int TurnsToActivate = 1;

		public bool isCard
		{
			get { return UID > 0; }
		}

		public bool isHero
		{
			get { return UID < 0; }
		}

		/// <summary>
		/// Starts at full health, since MaxHealth copies Health.
		/// </summary>
		public CombatEntity (int UID, int CardID, int Health, int Attack, int Level)
		{
			this.UID = UID;
			this.CardID = CardID;
			this.Health = Health;
			this.MaxHealth = Health;
			this.Attack = Attack;
			this.Level = Level;
		}

		/// <summary>
		/// Named variant that also starts at full health; Attack is not set here and stays 0.
		/// </summary>
		public CombatEntity(int UID, int CardID, int Health, string Name, int Level)
		{
			this.UID = UID;
			this.CardID = CardID;
			this.Health = Health;
			this.MaxHealth = Health;
			this.Name = Name;
			this.Level = Level;

		}
	}
}
