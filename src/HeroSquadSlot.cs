/*
 * Sets up one hero squad slot from a commander: the leader portrait, lock state, training pips and
 * bonus panel. Clicks are forwarded to the leader.
 */
using System;
using UnityEngine;

public class HeroSquadSlot : MonoBehaviour
{
	public LeaderIsland Leader;
	public HeroSquadTrainingLevel TrainingLevel;
	public HeroSquadBonus SquadBonus;


	public ServiceDeckCommanderData model { get; private set; }

	public void Init(ServiceDeckCommanderData commander, int i=0)
	{
		model = commander;

		Leader.Init(Managers.Card.GetCardByID(model.CardID), model.Level, i);

		Leader.IsLocked = !model.IsUnlocked;

		// Locked commanders hide the pips and bonus panel, though both are still initialized
		// below.
		TrainingLevel.gameObject.SetActive(model.IsUnlocked);
		SquadBonus.gameObject.SetActive(model.IsUnlocked);

		TrainingLevel.Init(model.TrainingLevel);
		SquadBonus.Init(model, Managers.HeroTraining.GetBoostLevels(model.CardID), model.TrainingLevel);
	}

	public void SetOnClick(Action callback)
	{
		Leader.SetOnClick(callback);
	}

	public void OnClick()
	{
		Leader.OnClick();
	}
}
