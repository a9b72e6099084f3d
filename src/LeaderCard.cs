/*
 * Card view for a leader: portrait, name, level, skills, a yellow or blue highlight frame, a
 * new-leader badge, and a locked state that greys the portrait and shows a PVP tier requirement.
 * Instantiate clones the Resources prefab and calls Init. Init must run with a card before
 * UpdateLevel or IsLocked, because these read model, stats and unlockData. OnClick records the
 * leader as seen in PlayerPrefs before running a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LeaderCard : MonoBehaviour
{
	public tk2dSprite Frame;
	public tk2dSprite LevelFrame;
	public tk2dSprite Portrait;
	public TextMeshPro LevelText;
	public TextMeshPro NameText;
	public SkillDisplay[] Skills;
	public PVPTierBar LockedReq;
	public GameObject NewNotification;

	public Card model { get; private set; }
	public int level { get; private set; }
	public int uid { get; private set; }
	public CardLevelStats stats { get; private set; }
	public ServiceCommanderUnlockData unlockData { get; private set; }
	public bool IsLocked
	{
		get { return _isLocked; }
		set { SetLocked(value); }
	}
	#region Interaction
	private Action _OnSelect;
	private Action _OnPurchase;
	private bool _IsHighlighted;
	private bool _isLocked;
	private Action _OnClick;
	#endregion

	public bool IsHighlighted
	{
		get
		{
			return _IsHighlighted;
		}
		set
		{
			// Sprites are only swapped on a change, so setting false as the first value leaves the
			// prefab's frames as they are.
			if (_IsHighlighted != value)
			{
				_IsHighlighted = value;

				if (IsHighlighted)
				{
					Frame.SetSprite("leaderCard_hud_frame_yellow");
					LevelFrame.SetSprite("leaderCard_hud_lvl_yellow");
				}
				else
				{
					Frame.SetSprite("leaderCard_hud_frame_blue");
					LevelFrame.SetSprite("leaderCard_hud_lvl_blue");
				}
			}
		}
	}

	public static LeaderCard Instantiate(Card c, int l = 1)
	{
		GameObject go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/LeaderCard")) as GameObject;
		LeaderCard card = go.GetComponent<LeaderCard>();
		card.Init(c, l);
		return card;
	}

	#region Methods
	public void Init(Card c, int l = 1)
	{
		// With no card only the two texts are hidden; model, stats and the rest keep their earlier
		// values.
		if (c == null)
		{
			// Hide the level/name frame when there is no card.
			LevelText.gameObject.SetActive(false);
			NameText.gameObject.SetActive(false);
			return;
		}
		model = c;
		level = l;
		uid = -1; // No UID.
		stats = Managers.Card.GetCardStats(model.ID, level);
		unlockData = Managers.Card.GetCommanderUnlockData(model.ID);
		if (unlockData == null)
		{
			// A blank unlock record stands in so SetLocked can read IsReward and PVPLevelReq
			// without a null check.
			unlockData = new ServiceCommanderUnlockData();
		}

		// Name and Level
		LevelText.gameObject.SetActive(true);
		NameText.gameObject.SetActive(true);
		LevelText.text = level.ToString();
		NameText.text = model.Name;

		// Skills
		UpdateSkills();
		
		// New Leader Notification
		if (NewNotification != null)
		{
			NewNotification.SetActive(false);
            // The badge shows for leaders flagged LeaderNoPVPDrop until OnClick stores 1 under the
            // same HeroSeen_ key.
            if ( model.LeaderNoPVPDrop && PlayerPrefs.GetInt("HeroSeen_" + model.ID) != 1)
            {
                NewNotification.SetActive(true);
            }
		}

		// Background
		string pictureName = model.Picture.Substring(0, 1).ToLower() + model.Picture.Substring(1) + "_card";
		// Once the portrait sprite is set, the lock state is reapplied so the grey or blend shader
		// lands on the loaded portrait.
		ScreenUtil.SetSprite(Portrait, c.LeaderPicture, c.BundleID, "LeadersBosses", (a) =>
		{
			SetLocked(_isLocked);
            
		});
	}

	public void UpdateLevel(int l)
	{
		level = l;
		stats = Managers.Card.GetCardStats(model.ID, level);
		LevelText.text = level.ToString();
		UpdateSkills();
	}

	public void UpdateUID(int id)
	{
		uid = id;
	}
	#endregion

	#region Interaction Methods
	public void SetOnSelect(Action callback)
	{
		_OnSelect = callback;
	}
	
	public void SetOnPurchase(Action callback)
	{
		_OnPurchase = callback;
	}

	public void SetOnClick(Action callback)
	{
		_OnClick = callback;
	}

	public void OnClick()
	{
        // Marks the leader as seen before any callback runs. _OnClick takes priority, and
        // _OnSelect runs only when no click action is set.
        PlayerPrefs.SetInt("HeroSeen_" + model.ID, 1);

		if (NewNotification != null)
		{
			NewNotification.SetActive(false);
		}

        if (_OnClick != null)
        {
            _OnClick();
        }
        else if (_OnSelect != null)
		{
			_OnSelect();
		}
    }

	public void OnPurchase()
	{
		if (_OnPurchase != null)
		{
			_OnPurchase();
		}
	}
    #endregion

    #region Locked methods
    private void SetLocked(bool locked)
	{
		_isLocked = locked;
		if (IsLocked)
		{
			ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
			if(LockedReq != null)
			{
				LockedReq.gameObject.SetActive(true);
				// Reward unlocks hide the tier plate, icon and text children. Otherwise rank data
				// is fetched for at least level 1, so PVPLevelReq 0 reads rank 1 while the bar
				// still receives 0.
				if (unlockData.IsReward)
				{
					LockedReq.transform.FindChild("TierPlate").gameObject.SetActive(false);
					LockedReq.transform.FindChild("TierIcon").gameObject.SetActive(false);
					LockedReq.transform.FindChild("TierText").gameObject.SetActive(false);
				}
				else
				{
					LockedReq.transform.FindChild("TierPlate").gameObject.SetActive(true);
					LockedReq.transform.FindChild("TierIcon").gameObject.SetActive(true);
					LockedReq.transform.FindChild("TierText").gameObject.SetActive(true);
					ServicePVPLevelData rankData = Managers.Arena.GetRankData(Mathf.Max(unlockData.PVPLevelReq, 1));
					LockedReq.initialize(rankData, unlockData.PVPLevelReq);
				}
			}
		}
		else
		{
			ScreenUtil.SetBlendShader(Portrait.GetComponent<MeshRenderer>());
			if(LockedReq != null)
				LockedReq.gameObject.SetActive(false);
		}
		// Runs last so that locking hides every skill and unlocking shows them again.
		UpdateSkills();
	}
	#endregion

	#region Hidden Methods
	private void UpdateSkills()
	{
		for (int i = 0; i < Skills.Length; i++)
			Skills[i].gameObject.SetActive(false);

		if (IsLocked)
			return;

		// Show the skills in reverse order, as many as there are slots.
		List<ServiceSkillData> skills = new List<ServiceSkillData>(stats.Skills);
		skills.Reverse();
		int numSkills = Mathf.Min(skills.Count, Skills.Length);
		for (int i = 0, len = numSkills; i < len; i++)
		{
			Skills[i].gameObject.SetActive(true);
			Skills[i].Init(skills[i]);
		}
	}
	#endregion
}
