/*
 * Shows that a leader has finished training, with the old and new squad bonuses side by side.
 * After it appears, a short animation raises the displayed training level by one while touch is
 * turned off.
 */
using System.Collections;
using UnityEngine;
using LanviMex.Data;

public class LeaderTrainingCompletePopup : Popup
{
	public LeaderIsland Leader;
	public HeroSquadTrainingLevel TrainingLevel;
	public HeroSquadBonus OldBonus;
	public HeroSquadBonus NewBonus;

	public LeaderTrainingCompletePopup Init(ServiceDeckCommanderData commanderData)
	{
		base.Init();

		Leader.Init(Managers.Card.GetCardByID(commanderData.CardID), commanderData.Level, 0);
		TrainingLevel.Init(commanderData.TrainingLevel);
		ServiceHeroTrainingData boostLevels = Managers.HeroTraining.GetBoostLevels(commanderData.CardID);
		// The old bonus uses the current training level and the new one uses the next level,
		// matching the increment the fanfare shows.
		OldBonus.Init(commanderData, boostLevels, commanderData.TrainingLevel, false);
		NewBonus.Init(commanderData, boostLevels, commanderData.TrainingLevel + 1, true);

		return this;
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();

		// Touch stays off until the fanfare ends, so the popup cannot be closed mid-animation.
		IsTouchEnabled = false;

		StartCoroutine(FanfareAnimation());
	}

	public IEnumerator FanfareAnimation()
	{
		yield return new WaitForSeconds(1f);

		// Only the displayed level is raised here; the commander data passed to Init is not
		// touched.
		TrainingLevel.Level++;

		GoTweenChain pulseAnim = new GoTweenChain();
		pulseAnim.autoRemoveOnComplete = true;
		pulseAnim.append(new GoTween(TrainingLevel.transform, 0.15f, 
			new GoTweenConfig()
				.scale(1.2f)
				.localPosition(Vector3.zero)
				.setEaseType(GoEaseType.QuadIn)
			)
		);
		pulseAnim.append(new GoTween(TrainingLevel.transform, 0.1f, 
			new GoTweenConfig()
				.scale(1f)
				.localPosition(Vector3.zero)
				.setEaseType(GoEaseType.QuadOut)
			)
		);
		Go.addTween(pulseAnim);

		// Waits the 0.25s that the two tweens take (0.15 + 0.1) before turning touch back on.
		yield return new WaitForSeconds(0.25f);

		IsTouchEnabled = true;

		yield break;
	}
}
