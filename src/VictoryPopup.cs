/*
 * Victory popup that shows the current commander's portrait and at most one reward panel. Init
 * takes the first reward kind that applies: arena points, platinum rating, event points or guild
 * war points. The platinum, event and guild branches record a start value, an end value and a
 * progress bar for ShowRoutine. OnAfterShow hides Continue and runs ShowRoutine, which animates
 * the panel, may fire a platinum tutorial event and hides the popup on its own when no tutorial is
 * active. Tutorial messages can lock touch or close the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;

public class VictoryPopup : Popup
{
    private const int PVP_TUTORIAL_4_ID = 103;

	public GameObject ContinueButton;
	public tk2dSprite CommanderPortrait;
	public RatingReward RatingReward;
	public Transform EventPoints;
	public Transform PlatinumRatingReward;
	public GameObject[] IPFanfare;
	private int _startValue;
	private int _endValue;
	private tk2dUIProgressBar _progress;
	private bool _isPlatinumBattle;

	public VictoryPopup Init(ServiceRewardData rewardData)
	{
		Init();
		ShowSound = string.Empty;
		HideSound = string.Empty;

		Card card = Managers.Deck.CurrentDeckCommander.BaseCard;
		ScreenUtil.SetSprite(CommanderPortrait, card.LeaderPictureVictoryFull, card.BundleID, "LeadersBosses");

		RatingReward.gameObject.SetActive(false);
		EventPoints.gameObject.SetActive(false);
		PlatinumRatingReward.gameObject.SetActive(false);

		// Cleared so that a reward without a progress bar leaves ShowRoutine's progress branch
		// skipped.
		_progress = null;
		_startValue = 0;
		_endValue = 0;
		_isPlatinumBattle = false;
		
		if (rewardData != null)
		{
			// Any non-zero arena points, negative included, take this branch ahead of every other
			// reward kind.
			if (rewardData.ArenaPoints != 0)
			{
				RatingReward.gameObject.SetActive(true);
				RatingReward.init(rewardData.ArenaPoints, Managers.Arena.PlayerPvPData);
			}
			else if (rewardData.ArenaRating > 0)
			{
				PlatinumRatingReward.gameObject.SetActive(true);
				PlatinumRatingReward.FindChild("Text").GetComponent<TMPro.TextMeshPro>().text = "+" + rewardData.ArenaRating.ToString();
				// The bar runs from the points before the win to the current points. For example,
				// 1540 points with a rating gain of 40 animates from 1500 to 1540.
				_startValue = Managers.Arena.PlayerPvPData.Points - rewardData.ArenaRating;
				_endValue = Managers.Arena.PlayerPvPData.Points;
				_progress = PlatinumRatingReward.GetComponentInChildren<tk2dUIProgressBar>();
				_isPlatinumBattle = true;
			}
			else if (rewardData.EventPoints != null && rewardData.EventPoints.Number > 0 && !Managers.Events.IsBrawlEvent(rewardData.EventPoints.ID))
			{
				EventPoints.gameObject.SetActive(true);
				ServiceEventData eventData = Managers.Events.GetEvent(rewardData.EventPoints.ID);
				// Challenge events show a level gain and set no bar, so ShowRoutine animates
				// nothing for them.
				if (Managers.Events.IsChallengeEvent(rewardData.EventPoints.ID)) {
					EventPoints.Find("Text").GetComponent<TMPro.TextMeshPro>().text = LocalizationUtil.LocalizeUI("Level") + "+" + rewardData.EventPoints.Number.ToString();
				}
				else {
					EventPoints.Find("Text").GetComponent<TMPro.TextMeshPro>().text = "+" + rewardData.EventPoints.Number.ToString();
					_startValue = eventData.Points - rewardData.EventPoints.Number;
					_endValue = eventData.Points;
					_progress = EventPoints.GetComponentInChildren<tk2dUIProgressBar>();
				}
				EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(eventData.PointsRewardAsset);

			}
			else if (rewardData.GuildWarPoints > 0)
			{
				ServiceEventData guildData = Managers.GuildWar.CurrentGuildWar;
				EventPoints.gameObject.SetActive(true);
				EventPoints.Find("Text").GetComponent<TMPro.TextMeshPro>().text = "+" + rewardData.GuildWarPoints.ToString();
				EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(guildData.PointsRewardAsset);
				_startValue = guildData.Points - rewardData.GuildWarPoints;
				_endValue = guildData.Points;
				_progress = EventPoints.GetComponentInChildren<tk2dUIProgressBar>();
			}
		}

		// Only the fanfare whose index equals the commander card's Type is switched on, and null
		// slots are skipped.
		for (int i = 0; i < IPFanfare.Length; i++)
		{
			if (IPFanfare[i] == null)
				continue;

			IPFanfare[i].SetActive(i == card.Type);
		}

        // The tutorial listeners are registered here and removed only in OnDestroy.
        Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

		return this;
	}

    private void OnDestroy()
    {
        Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
    }

    private void StartTutorial()
    {
        IsTouchEnabled = false;
    }

    /// <summary>
    /// When the tutorial ends, touch is turned back on, Continue is shown and the popup closes.
    /// </summary>
    private void EndTutorial()
    {
        IsTouchEnabled = true;
        ContinueButton.SetActive(true);
        Hide();
    }

	private void OnTutorialAction(TutorialAction action) 
	{
		switch (action.Name) {
		case "tapVictory":
			Hide();
			break;

		}
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();
		// Continue stays hidden until ShowRoutine has played the reward animation and found no
		// active tutorial.
		ContinueButton.SetActive(false);
		StartCoroutine(ShowRoutine());
	}

	/// <summary>
	/// The progress branch runs when the shown reward holds a progress bar.
	/// </summary>
	public IEnumerator ShowRoutine()
	{
		yield return new WaitForSeconds(0.5f);
		if (RatingReward.gameObject.activeSelf)
		{
			StartCoroutine(RatingReward.AnimateRoutine());
		}
		else if (_progress != null)
		{
			// The text is scaled up, the bar's range is set to start..end with the value at the
			// start, and the text is scaled back down. Only then does the bar fill over the range.
			Go.addTween(new GoTween(_progress.progressText.transform, 0.2f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.QuadIn)));
			yield return new WaitForSeconds(0.2f);
			_progress.enabled = true;
			_progress.MinValue = _startValue;
			_progress.MaxValue = _endValue;
			_progress.Value = _startValue;
			Go.addTween(new GoTween(_progress.progressText.transform, 0.1f, new GoTweenConfig().scale(1.0f).setEaseType(GoEaseType.QuadOut)));
			yield return new WaitForSeconds(0.1f);
			StartCoroutine(_progress.ValueTo(_endValue, 1.0f, 0.1f));
		}

		// The platinum tutorial event fires 1.5 seconds later, and only after a platinum win while
		// tutorial 103 is not yet complete.
		if (Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_4_ID) == false 
			&& _isPlatinumBattle)
		{
			yield return new WaitForSeconds(1.5f);
			Managers.Tutorial.EventTriggered("platinumBattleWon");
		}

		// With no active tutorial, the popup shows Continue and closes itself two seconds later.
		// Otherwise it waits for the tutorial to end or for a tapVictory action.
		if(Managers.Tutorial.IsActive == false)
		{
			ContinueButton.SetActive(true);
			yield return new WaitForSeconds(2.0f);
			Hide();
		}

	}

	public override void OnHide()
	{
		// Stopping the coroutines first keeps ShowRoutine from calling Hide again after the popup
		// is already hiding.
		StopAllCoroutines();
		base.OnHide();

	}
}
