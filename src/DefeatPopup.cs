/*
 * Shows the defeat screen: the commander's defeat portrait, at most one reward panel, and looping
 * explosion effects with camera shake. Init picks the panel from the reward data and stores start
 * and end values for a progress bar. OnAfterShow then starts two coroutines. ShowRoutine animates
 * the chosen panel, shows the continue button and continues on its own after two seconds.
 * animateExplosions repeats until OnHide stops every coroutine on this popup.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class DefeatPopup : Popup
{
	public GameObject ContinueButton;
	public tk2dSprite Portrait;
	public TextMeshPro[] EnergyCostTexts;
	public Transform[] EnergyIcons;
	public tk2dSpriteAnimator[] Explosions;
	public RatingReward RatingReward;
	public Transform PlatinumRatingReward;
	public Transform EventPoints;

	private IEnumerator explosionAnimator;
	private CameraShake cameraShake;

	/// <summary>
	/// Chooses whether OnContinue calls Hide or only runs the OnHide cleanup.
	/// </summary>
	private bool _closeOnContinue;
	/// <summary>
	/// Bar range in points, set only by the arena rating, non-challenge event and guild war
	/// branches of Init.
	/// </summary>
	private int _startValue;
	private int _endValue;
	/// <summary>
	/// Stays null for the arena points and challenge event cases, so ShowRoutine animates no bar
	/// for them.
	/// </summary>
	private tk2dUIProgressBar _progress;

	public DefeatPopup Init(ServiceRewardData rewardData, bool CloseOnContinue=true)
	{
		base.Init();
		
		ShowSound = string.Empty;
		HideSound = string.Empty;
		
		_closeOnContinue = CloseOnContinue;
				
		Card deck = Managers.Deck.CurrentDeckCommander.BaseCard;
		ScreenUtil.SetSprite(Portrait, deck.LeaderPictureDefeatFull, deck.BundleID, "LeadersBosses");
		
		RatingReward.gameObject.SetActive(false);
		EventPoints.gameObject.SetActive(false);
		// Only the first matching branch runs, so arena points take priority over rating, event
		// points and guild war points.
		if (rewardData != null) 
		{
			if (rewardData.ArenaPoints != 0) 
			{
				RatingReward.gameObject.SetActive(true);
				RatingReward.init(rewardData.ArenaPoints, Managers.Arena.PlayerPvPData);
			}
			else if (rewardData.ArenaRating < 0) 
			{
				PlatinumRatingReward.gameObject.SetActive(true);
				PlatinumRatingReward.FindChild("Text").GetComponent<TextMeshPro>().text = rewardData.ArenaRating.ToString();
				
				// ArenaRating is negative here, so the bar starts above the current total: with
				// 900 points and a rating of -30, it runs from 930 down to 900.
				_startValue = Managers.Arena.PlayerPvPData.Points - rewardData.ArenaRating;
				_endValue = Managers.Arena.PlayerPvPData.Points;
				_progress = PlatinumRatingReward.GetComponentInChildren<tk2dUIProgressBar>();
			}
			else if (rewardData.EventPoints != null && rewardData.EventPoints.Number < 0 && !Managers.Events.IsBrawlEvent(rewardData.EventPoints.ID)) 
			{
				EventPoints.gameObject.SetActive(true);
				ServiceEventData ed = Managers.Events.GetEvent(rewardData.EventPoints.ID);
				// Challenge events show a level label and get no bar range, so no bar animation
				// runs for them.
				if (Managers.Events.IsChallengeEvent(rewardData.EventPoints.ID)) 
				{
					EventPoints.Find("Text").GetComponent<TextMeshPro>().text = LocalizationUtil.LocalizeUI("Level") + rewardData.EventPoints.Number.ToString();

				}
				else 
				{
					EventPoints.Find("Text").GetComponent<TextMeshPro>().text = rewardData.EventPoints.Number.ToString();

					// Number is negative here: with 500 points and -20, the bar runs from 520 down
					// to 500.
					_startValue = ed.Points - rewardData.EventPoints.Number;
					_endValue = ed.Points;
					_progress = EventPoints.GetComponentInChildren<tk2dUIProgressBar>();
				}

				EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(ed.PointsRewardAsset, "Prefabs/", "Prefabs/LoadWheel");
			} 
			else if (rewardData.GuildWarPoints > 0)
			{
				ServiceEventData ed = Managers.GuildWar.CurrentGuildWar;

				EventPoints.gameObject.SetActive(true);
				EventPoints.Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.GuildWarPoints.ToString();
					
				EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(ed.PointsRewardAsset, "Prefabs/", "Prefabs/LoadWheel"); 
				
				// Points were gained: with 300 points and +25, the bar runs from 275 up to 300.
				_startValue = ed.Points - rewardData.GuildWarPoints;
				_endValue = ed.Points;
				_progress = EventPoints.GetComponentInChildren<tk2dUIProgressBar>();
			}	
		}
		
		// Explosions start hidden; animateExplosions turns each one on just before it plays.
		foreach (tk2dSpriteAnimator ta in Explosions)
		{
			ta.gameObject.SetActive(false);
		}
		
		return this;
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();
		
		// Can be null if the main camera has no CameraShake, which Shake allows.
		cameraShake = Camera.main.GetComponent<CameraShake>();
		explosionAnimator = animateExplosions();
		
		ContinueButton.SetActive(false);
		StartCoroutine(ShowRoutine());
		StartCoroutine(explosionAnimator);
		
	}
	
	public IEnumerator ShowRoutine() 
	{
		yield return new WaitForSeconds(0.5f);
		
		if (RatingReward.gameObject.activeSelf) 
		{
			StartCoroutine(RatingReward.AnimateRoutine());
		} 
		else if (_progress != null)
		{
			Go.addTween(new GoTween(_progress.progressText.transform, 0.2f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.QuadIn)));
			yield return new WaitForSeconds(0.2f);
		
			_progress.enabled = true;
			// Max is set to the start value and Min to the end value before the bar moves to the
			// end value.
			_progress.MaxValue = _startValue;
			_progress.MinValue = _endValue;
			_progress.Value = _startValue;
		
			Go.addTween(new GoTween(_progress.progressText.transform, 0.1f, new GoTweenConfig().scale(1).setEaseType(GoEaseType.QuadOut)));
			yield return new WaitForSeconds(0.1f);

			StartCoroutine(_progress.ValueTo(_endValue, 1f, 0.1f));			
		}
		
		ContinueButton.SetActive(true);
		// The player can continue by hand now, or the popup continues on its own two seconds
		// later.
		yield return new WaitForSeconds(2f);

		OnContinue();		
	}

	public void OnContinue()
	{
		if (_closeOnContinue)
			Hide();
		else
			OnHide();
	}

	/// <summary>
	/// Stopping all coroutines ends the endless explosion loop and any bar animation that is still
	/// running.
	/// </summary>
	public override void OnHide()
	{
		StopAllCoroutines();
		Managers.Audio.PlayDefaultMusic();
		base.OnHide();
	}

	/// <summary>
	/// Each cycle lasts about 4.75 seconds: 0.5s, explosion 0, 0.8s, explosion 1, 0.45s, explosion
	/// 2, 1s, all hidden, 2s. Explosions must hold at least three animators.
	/// </summary>
	IEnumerator animateExplosions()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);
			
			Managers.Audio.PlaySound("Combat/sfx_throwdown_defeat-explosions1");
			Explosions[0].gameObject.SetActive(true);
			Explosions[0].Play();
			Shake(0.3f);

			yield return new WaitForSeconds(0.6f);
			
			yield return new WaitForSeconds(0.2f);
			
			Managers.Audio.PlaySound("Combat/sfx_throwdown_defeat-explosions2");
			Explosions[1].gameObject.SetActive(true);
			Explosions[1].Play();
			Shake(0.2f);

			yield return new WaitForSeconds(0.4f);
			
			yield return new WaitForSeconds(0.05f);
			
			Managers.Audio.PlaySound("Combat/sfx_throwdown_defeat-explosions3");
			Explosions[2].gameObject.SetActive(true);
			Explosions[2].Play();
			Shake(0.2f);
			yield return new WaitForSeconds(1f);

			foreach (tk2dSpriteAnimator ta in Explosions)
			{
				ta.gameObject.SetActive(false);
				
			}
			yield return new WaitForSeconds(2f);

		}
	}

	void Shake(float duration)
	{
		if (cameraShake == null)
			return;
		
		cameraShake.Shake(duration, 0.2f);
	}
}
