/*
 * Leader figure standing on an island, with a portrait or fight pose, name and level frames, an XP
 * token icon, a locked state with a PVP tier requirement, and timed victory or defeat expressions.
 * Init fills all of this and shows a placeholder for a null card. Sprites set through
 * ScreenUtil.SetSprite finish in callbacks that refit the tk2dUIItem's BoxCollider to the portrait
 * and reapply the grey shader when the figure is locked. ShowExpression is a coroutine the caller
 * must start. The On methods forward input to the actions stored by the matching Set methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LeaderIsland : MonoBehaviour
{
	public enum Expression
	{
		idle,
		victory,
		defeat,
	}
	
	public tk2dSprite Portrait;
	public AssetPrefab FightPose;
	public tk2dSprite Island;
	public TextMeshPro LevelText;
	public tk2dSprite LevelFrame;
	public TextMeshPro NameText;
	public tk2dSlicedSprite NameFrame;
	public TextMeshPro UnlockText;
	public tk2dSlicedSprite UnlockFrame;
	public PVPTierBar LockedReq;
	public tk2dSprite XPIcon;
	public tk2dUIItem UIItem;
	public bool Flipped;
	public bool ShowFightPose;
	
	public ServiceCommanderUnlockData unlockData { get; private set; }
	public Card model { get; private set; }
	public int level { get; private set; }
	public int uid { get; private set; }
	public int island { get; private set; }
	public bool IsLocked
	{ 
		get { return _isLocked; }
		set { SetLocked(value); }
	}
	private bool _isLocked;
	private Action _OnClick;
	private Action _OnDown;
	private Action _OnUp;
	private tk2dSpriteCollectionData _originalSpriteCollection;
	
	#region Monobehaviour
	void Awake()
	{
		// Keeps the prefab's sprite collection so the null-card placeholder can still be drawn
		// from it after a bundle portrait has been set.
		_originalSpriteCollection = Portrait.Collection;
	}
	#endregion
	
	#region Methods
	public void Init(Card c, int l = 1, int i = 0)
	{
		model = c;
		level = l;
		uid = -1; // No UID.
		island = i;
		
		// Name and Level
		LevelText.text = level.ToString();
		// A null card leaves the name empty and hides the name and level frames.
		if (NameText != null)
			NameText.text = model != null ? model.Name : string.Empty;
		if (NameFrame != null)
			NameFrame.gameObject.SetActive(model != null);
		if (LevelFrame != null)
			LevelFrame.gameObject.SetActive(model != null);
		
		// Island
		if (island == 0)
			island = UnityEngine.Random.Range(1, 4);
		// Island 0 picks a random style; integer Random.Range excludes its top value, so the
		// result is 1 to 3.
		Island.SetSprite("character_island_" + island);
		if (Island.gameObject.activeSelf && NameText != null)
		{
			// Forces a text layout so lineInfo[0] matches the new name. The frame is then sized to
			// both margins plus the first line's length, times 100, with 159 as the minimum. For
			// example, 0.1 + 0.1 + 1.2 gives 140, which is raised to 159.
			NameText.ForceMeshUpdate();
			float width = (NameText.textContainer.margins.x + NameText.textContainer.margins.z + NameText.textInfo.lineInfo[0].length) * 100f;
			if (NameFrame != null)
				NameFrame.dimensions = new Vector2(Mathf.Max(width, 159f), NameFrame.dimensions.y);
		}
		
		// Get UIItem handler.
		if (UIItem == null)
		{
			// Without an assigned UIItem, the handler is taken from the portrait or its parent;
			// the collider code below depends on it.
			if (Portrait.GetComponent<tk2dUIItem>() != null)
				UIItem = Portrait.GetComponent<tk2dUIItem>();
			else if (Portrait.transform.parent.GetComponent<tk2dUIItem>() != null)
				UIItem = Portrait.transform.parent.GetComponent<tk2dUIItem>();
		}

		// Background
		Portrait.gameObject.SetActive(true);
		if (FightPose != null)
			FightPose.gameObject.SetActive(false);
		string portraitImageName = model != null ? model.LeaderPictureDialog : "placeholder_dialog";
		string flippedPortraitImageName = model != null ? model.LeaderPictureDialogFlipped : "placeholder_dialog";
		int bundleID = model != null ? model.BundleID : 0;
		if (model == null)
		{
			// The placeholder comes from the original collection, and the collider is fitted to it
			// at once, without a callback.
			Portrait.SetSprite(_originalSpriteCollection, portraitImageName);

			UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
			UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;
		}
		else if (Flipped)
		{
			List<string> availablePictures = new List<string>();
			availablePictures.Add(flippedPortraitImageName);
			availablePictures.Add(portraitImageName); // old variants might not have the new flipped variant.
			// Flipped leaders try the flipped picture first, then the normal one. When the normal
			// picture is what loaded, FlipX mirrors it. The callback then refits the collider,
			// reapplies the grey shader when locked, and loads the fight pose.
			ScreenUtil.SetSprite(Portrait, availablePictures, bundleID, "LeadersBosses", (x) =>
			{
				UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
				UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;
				Portrait.FlipX = x.CurrentSprite.name != flippedPortraitImageName;
				if (IsLocked == true)
					ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
				if (ShowFightPose == true)
					LoadFightPose();
			});
		}
		else
		{
			ScreenUtil.SetSprite(Portrait, portraitImageName, bundleID, "LeadersBosses", (x) =>
			{
				UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
				UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;
				// Clears any mirroring left by an earlier flipped Init.
				Portrait.FlipX = false;
				if (IsLocked == true)
					ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
				if (ShowFightPose == true)
					LoadFightPose();
			});
		}
		
		// XP icon.
		if (model != null)
		{
			ScreenUtil.SetSprite(XPIcon, model.LeaderPictureTokenSmall, bundleID, "LeadersBosses", (x) =>
			{
				if (IsLocked == true)
					ScreenUtil.SetGreyShader(XPIcon.GetComponent<MeshRenderer>());
			});
			// unlockData is only refreshed when there is a card. SetLocked reads it, so locking
			// needs an earlier Init with a card.
			unlockData = Managers.Card.GetCommanderUnlockData(model.ID);
            if (unlockData == null)
            {
                unlockData = new ServiceCommanderUnlockData();
            }
		}
		
		// Locked text
		if (UnlockFrame != null)
			UnlockFrame.gameObject.SetActive(false);
			
		// Stops coroutines started on this component, such as ShowExpression, so a delayed revert
		// cannot overwrite the new portrait.
		StopAllCoroutines();
	}
	
	public void UpdateLevel(int l)
	{
		level = l;
		LevelText.text = level.ToString();
	}
	
	public void UpdateUID(int id)
	{
		uid = id;
	}
	
	public IEnumerator ShowExpression(Expression expression, float duration = 2f)
	{
		List<string> imageNames = new List<string>();
		// Each expression lists its own picture, then the plain dialog picture and a placeholder,
		// as candidates in order. Idle uses only the dialog picture. A card is required, because
		// model is read without a check.
		switch (expression)
		{
			case Expression.defeat:
				imageNames.Add(model.LeaderPictureDefeatDialog);
				imageNames.Add(model.LeaderPictureDialog);
				break;
				
			case Expression.victory:
				imageNames.Add(model.LeaderPictureVictoryDialog);
				imageNames.Add(model.LeaderPictureDialog);
				break;
				
			default:
				imageNames.Add(model.LeaderPictureDialog);
				break;
		}
		imageNames.Add("placeholder_dialog");
		// Nothing changes when the first candidate is already on screen.
		if (imageNames[0] == Portrait.CurrentSprite.name)
			yield break;

		// Captured before the pose is hidden below, so the pose can return after the expression.
		bool restorePose = ShowFightPose == true && FightPose.gameObject.activeSelf;
		if (ShowFightPose == true)
		{
			Portrait.gameObject.SetActive(true);
			FightPose.gameObject.SetActive(false);
		}
		ScreenUtil.SetSprite(Portrait, imageNames);
		if (IsLocked == true)
			ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());

		// A duration of 0 or below keeps the expression until something else changes the portrait.
		if (duration > 0)
		{
			yield return new WaitForSeconds(duration);
			List<string> revertPictures = new List<string>();
			if (Flipped)
				revertPictures.Add(model.LeaderPictureDialogFlipped);
			revertPictures.Add(model.LeaderPictureDialog);
			// Reverts the same way Init does: the flipped picture comes first when Flipped, and
			// FlipX is set when the normal picture stands in.
			ScreenUtil.SetSprite(Portrait, revertPictures, model.BundleID, "LeadersBosses", (x) =>
			{
				Portrait.FlipX = Flipped && x.CurrentSprite.name != model.LeaderPictureDialogFlipped;
				if (IsLocked == true)
					ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
			});
			if (restorePose)
			{
				Portrait.gameObject.SetActive(false);
				FightPose.gameObject.SetActive(true);
			}
		}
	}
	#endregion
	
	#region Interaction
	public void SetOnClick(Action callback)
	{
		_OnClick = callback;
	}
	
	public void OnClick()
	{
		if (_OnClick != null)
			_OnClick();
	}
	
	public void SetOnDown(Action callback)
	{
		_OnDown = callback;
	}
	
	public void OnDown()
	{
		if (_OnDown != null)
			_OnDown();
	}
	
	public void SetOnUp(Action callback)
	{
		_OnUp = callback;
	}
	
	public void OnUp()
	{
		if (_OnUp != null)
			_OnUp();
	}
	#endregion
	
	#region Locked methods
	private void SetLocked(bool locked)
	{
		_isLocked = locked;
		if (IsLocked == true)
		{
			ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
			ScreenUtil.SetGreyShader(XPIcon.GetComponent<MeshRenderer>());
			if (LockedReq != null)
			{
				LockedReq.gameObject.SetActive(true);
				// Reward unlocks hide the plate, trophy and tier text. Rank data is still fetched
				// for a level of at least 1.
				LockedReq.FrontPlate.gameObject.SetActive(!unlockData.IsReward);
				LockedReq.TrophyIcon.gameObject.SetActive(!unlockData.IsReward);
                LockedReq.TierText.gameObject.SetActive(!unlockData.IsReward);
                ServicePVPLevelData rankData = Managers.Arena.GetRankData(Mathf.Max(unlockData.PVPLevelReq, 1));
                LockedReq.initialize(rankData, unlockData.PVPLevelReq);
			}
		}
		else
		{
			ScreenUtil.SetBlendShader(Portrait.GetComponent<MeshRenderer>());
			ScreenUtil.SetBlendShader(XPIcon.GetComponent<MeshRenderer>());
			if (LockedReq != null)
				LockedReq.gameObject.SetActive(false);
		}
	}
	
	public void SetLockedMessage(string message)
	{
		// An empty message changes nothing. Otherwise the unlock frame replaces the name and level
		// frames, and LevelFrame, UnlockFrame and UnlockText must be assigned.
		if (message != string.Empty)
		{
			if (NameFrame != null)
				NameFrame.gameObject.SetActive(false);
			LevelFrame.gameObject.SetActive(false);
			UnlockFrame.gameObject.SetActive(true);
			UnlockText.text = message;
		}
	}
	#endregion
	
	#region Fight Pose methods
	private void LoadFightPose()
	{
		if (model == null || FightPose == null)
			return;
			
		// Loads only when an asset exists for the current facing. The collider is fitted to the
		// portrait first, because the portrait is hidden once the pose arrives.
		if (Flipped == false && model.FightPoseAsset == null)
			return;
		if (Flipped == true && model.FightPoseAssetFlipped == null)
			return;

		UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
		UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;
		FightPose.SetCallback((GameObject go) =>
		{
			if (go != null)
			{
				// If there's a fight pose, only show the fight pose.
				Portrait.gameObject.SetActive(false);
				FightPose.gameObject.SetActive(true);
			}
			else
			{
				// fallback to display the portrait if there's no fight pose (like for placeholder).
				Portrait.gameObject.SetActive(true);
				FightPose.gameObject.SetActive(false);
			}
		});
		FightPose.LoadAsset(Flipped == true ? model.FightPoseAssetFlipped : model.FightPoseAsset, "Prefabs/", "Prefabs/LoadWheel");
	}
	#endregion
}
