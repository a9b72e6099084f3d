/*
 * Pairs a small leader card, built from the commander's card and level, with one bonus row.
 */
using UnityEngine;

public class HeroSquadBonusEntry: MonoBehaviour
{
	public LeaderCardSmall Leader;
	public HeroSquadBonusRow Bonus;

	public void Init(ServiceDeckCommanderData commander, ServiceHeroTrainingBoostLevelData bonus)
	{
		Leader.Init(Managers.Card.GetCardByID(commander.CardID), commander.Level);
		Bonus.Init(bonus);
	}
}
