/*
 * Stats for one card level: Level, Attack, a scaled Health and the level's skills, with Skills
 * starting as an empty list.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class CardLevelStats : XmlObject
	{
		public CardLevelStats ()
		{
			this.Skills = new List<ServiceSkillData>();
		}

		public int Level { get; set; }
		public int Attack { get; set; }
		private int _health;
		/// <summary>
		/// Health stores the raw value but returns it times Managers.Player.CombatHealthMod,
		/// rounded by Math.Round's default to-even rule: 10 at 1.25 gives 12.5, which reads back as
		/// 12.
		/// </summary>
		public int Health { get { return (int)Math.Round( _health * Managers.Player.CombatHealthMod); } set { this._health = value; } }
		public List<ServiceSkillData> Skills { get; set; }
	}
}
