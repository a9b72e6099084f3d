/*
 * Lets the player browse leaders, assign an unlocked one to the current deck, buy locked ones with
 * soft currency, and preview a leader's stats at other levels. Init wires the leader list and
 * island callbacks. Selection and purchase both end in UpdateLeader, which resets the three
 * card-data fields and calls RefreshLeaderStats to redraw. NextLevel and PreviousLevel change only
 * the previewed card data and redraw. The commander choice is saved when the popup starts to hide.
 */
using System;
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LeaderSelectPopup : Popup {

    private const int PVP_TUTORIAL_2_ID = 101;

    public LeaderIsland Island;
	public tk2dSprite	Logo;
    public TextMeshPro LevelText;
    public TextMeshPro HealthText;
    public tk2dSprite HealthIcon;

    public GameObject[] Skills;
    public LeaderList Leaders;
    public tk2dUILayoutContainerSizer ItemList;
    public GameObject DefenseCard;
    public HeroXPProgressBar XPProgress;

	public GameObject	PreviousLevelButton;
	public GameObject	NextLevelButton;

	private ServiceCardData _initialCardData;
	private ServiceCardData _cardData;
	private ServiceCardData _prevLevelCardData;

	/// <summary>
	/// Callbacks must be set before the first UpdateLeaders so list clicks reach SelectLeader and
	/// the purchase handler.
	/// </summary>
	public LeaderSelectPopup Init() {

        base.Init();

        Leaders.SetOnSelect((index) => {
			SelectLeader(index);
        });

		Leaders.SetOnPurchase((index) => {
			// The shop only sends the unlock request when the cost is covered; otherwise it shows
			// a message and changes nothing.
			bool canAfford = Managers.Player.SoftCurrency >= Leaders.GetLeader(index).unlockData.RegularCost;
			if (canAfford) {
				// Touch stays off until the server responds, whether or not the purchase succeeds,
				// so the player cannot send a second purchase meanwhile.
				IsTouchEnabled = false;
				Managers.Deck.UnlockCommander(Leaders.GetLeader(index).unlockData.CardID, (response) => {
					IsTouchEnabled = true;
					if (response.Response.Result) {
						Debug.LogWarning("Purchase Success:");
						Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/New Hero Message", string.Empty), null, null, 4, 0);
						Leaders.UpdateLeaders();

						// select new leader
						Leaders.SelectedIndex = index;
						Managers.Deck.SetDeckCommander(Managers.Deck.CurrentDeckID, Leaders.SelectedLeader.model.ID);
						UpdateLeader();
					}
				});
			}
			else {
				Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Coins Hero Message", string.Empty), null, null, 4, 0);
			}
		});

		Island.SetOnClick(() => {
			StartCoroutine(Island.ShowExpression(LeaderIsland.Expression.victory, 2.0f));
		});

		Leaders.UpdateLeaders();

        UpdateLeader();

        return this;
    }

	public override void OnShow() {
		base.OnShow();
		UpdateLeader();
		Leaders.UpdateLeaders();
	}

    public override void OnBeforeHide() {
        base.OnBeforeHide();
        // Sends the commander choice with no callback, so a failed save is not reported here.
        Managers.Deck.SaveDeckCommander(Managers.Deck.CurrentDeckID, null);
    }

    public void SelectLeader(int index) {
        // Reselecting the current leader does nothing, so the level preview is not reset.
        if (index == Leaders.SelectedIndex) {
            return;
        }

        Leaders.SelectedIndex = index;

		// A locked leader can be selected and previewed but is not assigned to the deck.
		if (!Leaders.SelectedLeader.IsLocked) {
			Managers.Deck.SetDeckCommander(Managers.Deck.CurrentDeckID, Leaders.SelectedLeader.model.ID);
		}

        UpdateLeader();
    }

	private void UpdateLeader() {
		LeaderCard leader = Leaders.GetLeader(Leaders.SelectedIndex);

		if (leader != null) {
			// Locked leaders are previewed as new level 10 card data. Unlocked ones use the
			// player's owned data, and an empty selection falls back to the deck's current
			// commander.
			if (Leaders.SelectedLeader.IsLocked) {
				_initialCardData = new ServiceCardData(leader.model.ID, 10);
			}
			else {
				_initialCardData = Managers.Deck.GetCommander(leader.model.ID);
			}
		}
		else {
			_initialCardData = Managers.Deck.CurrentDeckCommander;
		}
		
		// All three fields start equal, so the first redraw shows the island's own level with no
		// yellow highlights or pulses.
		_cardData = _initialCardData;
		_prevLevelCardData = _cardData;

		Island.Init(Managers.Card.GetCardByID(_cardData.CardID), _cardData.Level, 0);
		
		if (leader != null && Leaders.SelectedLeader.IsLocked) {
			ServiceCommanderUnlockData unlockData = Managers.Card.GetCommanderUnlockData(leader.model.ID);

			string lockMessage;
			// A reward leader's message takes its name in {x}; any other takes its required PvP
			// level.
			if (unlockData.IsReward) {
				lockMessage = LocalizationUtil.getLocalizedString("Messages/Arena Unlock Premium Leader Message", string.Empty);
				lockMessage = lockMessage.Replace("{x}", leader.model.Name);
			}
			else {
				lockMessage = LocalizationUtil.getLocalizedString("Messages/Arena Unlock Leader Message", string.Empty);
				lockMessage = lockMessage.Replace("{x}", unlockData.PVPLevelReq.ToString());
			}

			Island.SetLockedMessage(lockMessage);
		}

		if (leader != null) {
			Island.IsLocked = Leaders.SelectedLeader.IsLocked;
		}

		RefreshLeaderStats();
	}

	private void RefreshLeaderStats() {
		Logo.SetSprite(Managers.Card.GetUnitTypeByID(_cardData.BaseCard.Type).Logo);

		// The island keeps the level it was given in UpdateLeader, so any previewed level above it
		// gets the "Upgraded" heading.
		string levelText = _cardData.Level <= Island.level ? LocalizationUtil.LocalizeUI("Level {0} Stats", null) : LocalizationUtil.LocalizeUI("Level {0} Upgraded Stats", null);
		LevelText.text = string.Format(levelText, _cardData.Level);

		// Health is shown in yellow and its icon pulses only when it differs from the comparison
		// level's health.
		bool healthChanged = _cardData.Stats.Health != _prevLevelCardData.Stats.Health;
		string healthText = LocalizationUtil.LocalizeUI("Max Health", null) + " ";
		if (healthChanged) {
			healthText += "<color=yellow>";
		}
		healthText += _cardData.Stats.Health;
		if (healthChanged) {
			healthText += "</color>";
		}
		HealthText.text = healthText;
		if (healthChanged) {
			pulseIcon(HealthIcon.transform);
		}


		//skills
		for (int i = 0; i < Skills.Length; i++) {
			// Skill slots past the card's skill count are hidden; the others are filled in order.
			if (_cardData.Stats.Skills.Count <= i) {
				Skills[i].SetActive(false);
			}
			else {
				Skills[i].SetActive(true);

				ServiceSkillData skillData = _cardData.Stats.Skills[i];
				SkillType skillType = Managers.Card.GetSkillTypeByID(skillData.SkillID);

				ScreenUtil.SetSprite(Skills[i].transform.FindChild("Icon").GetComponent<tk2dSprite>(), skillType.Icon, "placeholderSkillIcon");

				Skills[i].transform.FindChild("Modifier").gameObject.SetActive(_cardData.Stats.Skills[i].HasTraitModifier);
                Skills[i].transform.FindChild("IPModifier").gameObject.SetActive(_cardData.Stats.Skills[i].HasIPModifier);

                string skillName = Managers.Card.getCardSkillName(skillData);
				string uppercaseSkillName = skillName.ToUpper();
				int skillValue = Managers.Card.getCardSkillValue(_cardData, skillData.SkillID);
				// A value is shown only when it is positive. A skill missing at the comparison
				// level gets a yellow name, and a higher value gets a yellow number and an icon
				// pulse.
				if (skillValue > 0) {
					bool showPulse = Managers.Card.getCardSkillValue(_prevLevelCardData, skillData.SkillID) < skillValue;
					
					bool isNew = Managers.Card.getCardSkill(_prevLevelCardData, skillData.SkillID) == null;
					if (isNew) {
						skillName = "<color=yellow>" + skillName + "</color>";
					}

					if (showPulse) {
						skillName += "<color=yellow>";
					}
					skillName += "  " + skillValue;
					uppercaseSkillName += "  " + skillValue;
					if (showPulse) {
						skillName += "</color>";
					}
					
					if (showPulse) {
						pulseIcon(Skills[i].transform.FindChild("Icon"));
					}
				}

				Skills[i].transform.FindChild("TitleText").GetComponent<TextMeshPro>().text = skillName;
				Skills[i].transform.FindChild("BodyText").GetComponent<TextMeshPro>().text = Managers.Card.getSkillDisplay(skillData, false);
			}
		}

		// The XP bar needs owned commander data, so it is hidden for a leader the player does not
		// have.
		ServiceDeckCommanderData deckCardData = Managers.Deck.GetCommander(_cardData.CardID);
		if (deckCardData != null) {
			XPProgress.Init(deckCardData.Level, deckCardData.XP, Managers.Card.GetCardByID(_cardData.CardID).maxLevel);
			XPProgress.gameObject.SetActive(true);
		}
		else {
			XPProgress.Init(1, 0, 0);
			XPProgress.gameObject.SetActive(false);
		}

		PreviousLevelButton.SetActive(_cardData.Level > 1);
		NextLevelButton.SetActive(_cardData.Level < _cardData.MaxLevel);

		ItemList.Refresh();
	}

	public void NextLevel() {
		// Stops at the stat maximum. Example: initial level 3, moving to 4 compares against a new
		// level 3 card, so changes from 3 to 4 are highlighted.
		if (_cardData.Level == _cardData.Stats.MaxLevel) {
			return;
		}

		_cardData = new ServiceCardData(_cardData.CardID, Mathf.Min(_cardData.Level + 1, _cardData.Stats.MaxLevel));
		if (_cardData.Level > _initialCardData.Level) {
			_prevLevelCardData = new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1));
		}
		else {
			_prevLevelCardData = _cardData;
		}
		
		RefreshLeaderStats();
	}

	public void PreviousLevel() {
		if (_cardData.Level == 1) {
			return;
		}

		// Example with initial level 3: going from 5 to 4 compares 4 with 3. Going back to 3
		// compares it with itself, so no highlights remain.
		_cardData = new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1));

		if (_cardData.Level > _initialCardData.Level) {
			_prevLevelCardData = new ServiceCardData(_cardData.CardID, Mathf.Max(1, _cardData.Level - 1));
		}
		else {
			_prevLevelCardData = _cardData;
		}
		
		RefreshLeaderStats();
	}

	private void pulseIcon(Transform icon) {
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		// Tweens already on the icon are killed first, so quick repeated pulses restart instead of
		// stacking scales.
		Go.killAllTweensWithTarget(icon);
		// The icon scales to 1.5 over 0.1s, holds for 0.1s, then returns to 1 by 0.3s.
		flow.insert(0f, new GoTween(icon, 0.1f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut)));
		flow.insert(0.2f, new GoTween(icon, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut)));
		flow.play();
	}


    public void OnDefenseCardClick() {
		int defLevel = Managers.Arena.PlayerPvPLevelData.DefenseCardLevel;
		// A defense card level of 0 is shown as level 1.
		if (defLevel == 0) {
			defLevel = 1;
		}
		CardInfoPopup popup = Managers.Popup.Load<CardInfoPopup>().Init(new ServiceCardData(_cardData.BaseCard.DefenseCardID, defLevel));
		popup.ShowLevel = true;

		// The original animation is captured before the show handler overwrites it, so it can be
		// restored after this popup reappears.
		TPopAnimation origPopAnimation = PopAnimation;
		popup.setOnShow((p) => {
			// This popup hides with PopSettle while the card info popup is up. When that popup
			// closes, this one shows again and then restores its own animation.
			PopAnimation = TPopAnimation.PopSettle;
			Hide();
		});
		popup.setOnHide((p) => {
			setOnAfterShow((p2) => { PopAnimation = origPopAnimation; });
			Show();
		});
		popup.Show();
    }
}
