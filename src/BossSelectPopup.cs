/*
 * Popup for a boss mission. Init reads the unlocked mission data and fills in the energy cost,
 * campaign title, boss portrait, reward list and mastery stars. A start tap with too little energy
 * opens a recharge popup and is remembered, so OnShow can start the battle when this popup returns
 * with enough energy. OnAfterShow animates a reward this mission has just unlocked.
 */
using UnityEngine;
using TMPro;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Data = LanviMex.Data;

public class BossSelectPopup : Popup {

	public TextMeshPro[] EnergyCostTexts;
	public Transform[] EnergyIcons;
	public LeaderIsland Portrait;

	public tk2dSprite[] BossProgressionBarFill;
	public tk2dSprite BossMasteryIcon;

	public MissionRewardList Rewards;
	public CampaignTitleFrame CampaignTitleFrame;

	// v2 rewards
	public MissionRewardList RewardsV2;

	public GameObject FrameV2;
	public GameObject FrameV1;
	public GameObject ChangePoolText;
	public GameObject[] WatchAdsButtons;
	public GameObject[] LootBoosterButtons;

	public GameObject LeaderInfoPopupPrefab;
	LeaderInfoPopup _InfoPopup;

	/// <summary>
	/// Loaded on first use and kept through hides, so later taps reuse the same instance.
	/// </summary>
	public LeaderInfoPopup InfoPopup {
		get {
			if (_InfoPopup == null) {
				_InfoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab);
				_InfoPopup.DontDestroyOnHide = true;
			}
			return _InfoPopup;
		}
		private set {
			_InfoPopup = value;
		}
	}

	private Data.Card card;
	private int MissionID;
	private int EnergyCost;
	private int Mastery;

	private System.Action<int> _OnStartBattle;
	private System.Action<Data.Mission, bool, bool> _OnPlayCutscene;
	private bool _startClicked;

	public BossSelectPopup Init(int missionID) {
		base.Init();
		_startClicked = false;

		MissionID = missionID;

		var missionData = Managers.Mission.UnlockedMissionData(MissionID);

		EnergyCost = missionData.EnergyReq;

		Mastery = missionData.Level - 1;

		Data.Campaign campaignData = Managers.Mission.GetCampaign(missionData.CampaignID);
		this.CampaignTitleFrame.Init(campaignData, missionID);

		card = Managers.Card.GetCardByID(missionData.CommanderID);
		Portrait.Init(card, missionData.CommanderLevel);
		Portrait.SetOnClick(() => {
			ShowLeaderInfoPopup();
		});

		foreach (var costText in EnergyCostTexts) {
			costText.text = missionData.EnergyReq.ToString();
		}
		foreach (var icon in EnergyIcons) {
			icon.localPosition = new Vector3(missionData.EnergyReq < 10 ? 0.84f : 0.68f, icon.localPosition.y, icon.localPosition.z);
		}

		if (Managers.Player.ConfigData.MasteryRewardsEnabled) {
			FrameV1.gameObject.SetActive(false);
			FrameV2.gameObject.SetActive(true);

			// If every mission-specific reward has a MinLevel below the current level, the shared
			// pool from config is shown without level locking, along with ChangePoolText.
			// Otherwise the mission's own rewards are shown level-locked.
			if (missionData.MasteryRewards.Max(x => x.MinLevel) < missionData.Level) {
				RewardsV2.SetRewards(Managers.Player.ConfigData.MasteryRewards, missionData.Level, false);
				ChangePoolText.SetActive(true);
			} else {
				RewardsV2.SetRewards(missionData.MasteryRewards, missionData.Level, true);
				ChangePoolText.SetActive(false);
			}
			RewardsV2.OnRewardClick = OnRewardClick;
			RewardsV2.OnRewardDown = OnRewardDown;
			RewardsV2.OnRewardUp = OnRewardUp;
		} else {
			FrameV1.gameObject.SetActive(true);
			FrameV2.gameObject.SetActive(false);

			// When this mission holds the freshly unlocked reward, the list is laid out one level
			// lower so that OnAfterShow can animate that reward's unlock.
			Rewards.SetRewards(missionData.Rewards, missionData.Level - (Managers.Mission.UnlockedMissionReward == MissionID ? 1 : 0), true);
			Rewards.OnRewardClick = OnRewardClick;
			Rewards.OnRewardDown = OnRewardDown;
			Rewards.OnRewardUp = OnRewardUp;
		}

		// Mastery splits into a star level and progress within it. Level 5 gives Mastery 4,
		// starLevel 2 and progress 1, so the first fill and icon_star02 show. Past the top star,
		// all three fills show with the top icon.
		int maxMastery = Managers.Player.ConfigData.OnyxMasteryEnabled ? 4 : 3;
		int starLevel = (Mastery / 3) + 1;
		int progress = Mastery % 3;

		if (starLevel > maxMastery) {
			BossProgressionBarFill[0].gameObject.SetActive(true);
			BossProgressionBarFill[1].gameObject.SetActive(true);
			BossProgressionBarFill[2].gameObject.SetActive(true);
			BossMasteryIcon.SetSprite("icon_star0" + maxMastery);
		} else {
			BossProgressionBarFill[0].gameObject.SetActive(progress > 0);
			BossProgressionBarFill[1].gameObject.SetActive(progress > 1);
			BossProgressionBarFill[2].gameObject.SetActive(false);
			BossMasteryIcon.SetSprite("icon_star0" + starLevel);
		}

		return this;
	}

	public override void OnShow() {
		base.OnShow();
		// Auto-start happens only when an earlier start tap opened the recharge popup and energy
		// now covers the cost. Otherwise the pending tap is dropped.
		if (_startClicked && Managers.Player.Energy >= EnergyCost) {
			gameObject.SetActive(false);
			OnStartBattle();
		} else {
			_startClicked = false;
		}
	}

	public override void OnAfterShow() {
		base.OnAfterShow();
		Managers.Audio.PlaySound(card.LeaderGreetingSound);

		// Resetting the marker to 0 makes the unlock animation run only on the first showing after
		// the unlock.
		if (Managers.Mission.UnlockedMissionReward == MissionID) {
			if (!Managers.Player.ConfigData.MasteryRewardsEnabled) {
				StartCoroutine(ShowUnlockReward());
			}
			Managers.Mission.UnlockedMissionReward = 0;
		}
	}

	public override void OnHide() {
		base.OnHide();
		Managers.Audio.StopSound(card.LeaderGreetingSound);
	}

	private IEnumerator ShowUnlockReward() {
		// Touch stays off while the list scrolls to the reward at index Mastery and animates it.
		IsTouchEnabled = false;
		yield return StartCoroutine(Rewards.ScrollToReward(Mastery));
		yield return StartCoroutine(Rewards.ShowUnlock(Mastery));
		IsTouchEnabled = true;
	}

	public void ShowInfoMessage() {
	}

	public void setOnPlayCutscene(System.Action<Data.Mission, bool, bool> callback) {
		_OnPlayCutscene = callback;
	}

	public void PlayCutscene() {
		if (_OnPlayCutscene != null) {
			bool promptIfSeen = !Managers.Mission.IsUnseenMissionOutro(MissionID);
			_OnPlayCutscene(Managers.Mission.GetMission(MissionID), true, promptIfSeen);
		}
	}

	public void setOnStartBattle(System.Action<int> callback) {
		_OnStartBattle = callback;
	}

	public void OnStartBattle() {
		// The first tap with too little energy only opens the recharge popup. Other taps,
		// including one made while a recharge tap is pending, pass the mission ID to the start
		// callback.
		if (!_startClicked && Managers.Player.Energy < EnergyCost) {
			_startClicked = true;
			Managers.Popup.Load<RechargePopup>(null).Init(false).Show();
		} else if (_OnStartBattle != null) {
			_OnStartBattle(MissionID);
		}
	}

	public void ShowLeaderInfoPopup() {
		InfoPopup.ShowLevel = false;
		InfoPopup.Init(new ServiceCardData(Portrait.model, Portrait.level), Portrait).Show();
	}

	private void OnRewardClick(MissionReward reward, int mastery) {
		if (reward.V2) {
			if (reward.CardSprite != null) {
				CardInfoPopup popup = Managers.Popup.Load<CardInfoPopup>(null);
				popup.IsRewardCard = true;
				popup.Init(reward.CardSprite.CardData, reward.CardSprite, null);
				popup.Show();
			}
		} else {
			// For v1 rewards, mastery is the list index. Indexes at or above Mastery get a
			// message, and lower ones open the card info popup.
			if (mastery >= Mastery) {
				Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Boss Mastery Prizes Message", string.Empty), null, null, 4.0f, 0f);
			} else {
				CardInfoPopup popup = Managers.Popup.Load<CardInfoPopup>(null);
				popup.IsRewardCard = true;
				popup.Init(reward.CardSprite.CardData, reward.CardSprite, null);
				popup.Show();
			}
		}

	}

	private void OnRewardDown(MissionReward reward, int mastery) {
		// Traits show only while a reward below Mastery that has a card sprite is pressed.
		// OnRewardUp hides them under the same test.
		if ((mastery < Mastery) && (reward.CardSprite != null)) {
			reward.CardSprite.ShowTraits();
		}
	}

	private void OnRewardUp(MissionReward reward, int mastery) {
		if ((mastery < Mastery) && (reward.CardSprite != null)) {
			reward.CardSprite.HideTraits();
		}
	}
}
