/*
 * Shows a horizontally scrolling map of campaigns. A small pool of campaign views is recycled
 * around the current index, and two alternating sets of title frame, sky and background (one for
 * even indexes, one for odd) are cross-faded between neighbours. Init picks the starting campaign
 * and calls OnScrollEnd, which lays out the pooled views and their mission nodes, centres the
 * container and refreshes the buttons. Every container move calls OnScrollUpdate, which turns the
 * container's x position into a fractional campaign index and derives the fades from it.
 * UnlockRoutine then plays the unlock and mastery animations that OnScrollEnd prepared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class MapScroller : MonoBehaviour
{
	/// <summary>
	/// OnScrollUpdate gives these depths to the opaque set, whose parity differs from
	/// CurrentCampaignIndex; the other set is placed at z -2 and -3.
	/// </summary>
	private const float CURRENT_SKY_POS_Z = 0f;
	private const float CURRENT_BG_POS_Z = -1f;
	private const float DESTINATION_SKY_POS_Z = 2f;
	private const float DESTINATION_BG_POS_Z = 1f;

	/// <summary>
	/// Moved along x to scroll: campaign i sits at x = CampaignWidth * i inside it, so a container
	/// x of -CampaignWidth * i centres campaign i. It also carries the BoxCollider, tk2dUIDragItem
	/// and tk2dUIItem used here.
	/// </summary>
	public Transform Container;
	/// <summary>
	/// The Odd fields draw campaigns at odd indexes and the Even fields draw those at even indexes,
	/// so two adjacent campaigns can be shown at once.
	/// </summary>
	public CampaignTitleFrame OddTitleFrame;
	public tk2dTiledSprite OddSky;
	public MapBackground OddBackgroundContainer;
	public CampaignTitleFrame EvenTitleFrame;
	public tk2dTiledSprite EvenSky;
	public MapBackground EvenBackgroundContainer;
	public float CampaignWidth = 10f;
	public float TitleFrameOffsetY = 0.1f;
	public Transform PreviousButton;
	public Transform NextButton;
	public tk2dSpriteCollectionData CampaignSpriteCollection;
	/// <summary>
	/// View i always shows the campaign whose index is congruent to i modulo the pool length, so
	/// only views that newly enter the window are rebuilt.
	/// </summary>
	public MapCampaignView[] CampaignViews;

	private Action<Mission, bool> _OnPlayCutscene;
	private Action<int, int> _OnMapNodeTap;
	/// <summary>
	/// OnScrollUpdate sets these to the campaign index each layer set shows, or to -1 when that set
	/// is unused.
	/// </summary>
	private int _oddIndex;
	private int _evenIndex;
	/// <summary>
	/// Mission IDs whose nodes still need an unlock or mastery animation. UnlockRoutine zeroes them
	/// once played, so later layouts stop preparing those nodes.
	/// </summary>
	private int _unlockedMissionID;
	private int _masteryMissionID;
	private MapNodeView _unlockedNode;
	private MapNodeView _masteryNode;
	private MapCampaignView _unlockedCampaign;

	public List<Campaign> Campaigns
	{
		get;
		private set;
	}

	public int CurrentCampaignIndex
	{
		get;
		private set;
	}

	public int CurrentUnlockedCampaignIndex
	{
		get;
		private set;
	}

	public int CurrentCampaignID
	{
		get { return Campaigns[CurrentCampaignIndex].ID; }
	}

	public MapCampaignView PrevCampaignView
	{
		get
		{
			return CurrentCampaignIndex == 0 ? null : CampaignViews[(CurrentCampaignIndex - 1) % CampaignViews.Length];
		}
	}

	public MapCampaignView NextCampaignView
	{
		get
		{
			return CurrentCampaignIndex == Campaigns.Count - 1 ? null : CampaignViews[(CurrentCampaignIndex + 1) % CampaignViews.Length];
		}
	}

	public MapCampaignView CurrentCampaignView
	{
		get
		{
			return CampaignViews[(CurrentCampaignIndex % CampaignViews.Length)];
		}
	}

	public MapBackground CurrentBackground
	{
		get
		{
			return (CurrentCampaignIndex % 2 == 0) ? EvenBackgroundContainer : OddBackgroundContainer;
		}
	}

	public tk2dTiledSprite CurrentSky
	{
		get
		{
			return (CurrentCampaignIndex % 2 == 0) ? EvenSky : OddSky;
		}
	}

	/// <summary>
	/// Chooses the start index in this priority: the campaign containing the newly unlocked
	/// mission, then the one containing the mastery mission, then the one with CurrentCampaignID,
	/// then 0.
	/// </summary>
	public void Init(List<Campaign> campaigns, int CurrentCampaignID, int UnlockedMissionID = 0, int MasteryMissionID = 0)
	{
		Campaigns = campaigns;
		_unlockedMissionID = UnlockedMissionID;
		_masteryMissionID = MasteryMissionID;
		_unlockedNode = null;
		_masteryNode = null;
		_unlockedCampaign = null;

		CurrentCampaignIndex = -1;
		if (UnlockedMissionID > 0) // Campaign index based on newly unlocked mission
		{
			CurrentCampaignIndex = campaigns.FindIndex(x => x.Missions.Contains(UnlockedMissionID));
			// If the unlocked mission is the first in its campaign, start one campaign earlier so
			// UnlockRoutine can scroll into it. For example, unlocking the first mission of index
			// 3 starts at index 2.
			if (CurrentCampaignIndex > 0 && Campaigns[CurrentCampaignIndex].Missions.IndexOf(UnlockedMissionID) == 0)
			{
				CurrentCampaignIndex--;
			}
		}
		else if (MasteryMissionID > 0)	// Campaign index based on mastery mission
		{
			CurrentCampaignIndex = campaigns.FindIndex(x => x.Missions.Contains(MasteryMissionID));
		}

		if (CurrentCampaignIndex < 0) 	// Campaign index based on ID
		{
			CurrentCampaignIndex = campaigns.FindIndex(x => x.ID == CurrentCampaignID);
		}
		if (CurrentCampaignIndex < 0)
		{
			CurrentCampaignIndex = 0;
		}

		OnScrollEnd();
	}

	private void OnScrollEnd(int oldIndex = -1)
	{
		// Initialize campaigns
		int index = CurrentCampaignIndex - CampaignViews.Length / 2;
		for (int i = 0; i < CampaignViews.Length; i++)
		{
			// Maps view i to the campaign index in [index, index + Length - 1] that is congruent
			// to i; the double modulo keeps the result non-negative. Example with Length 3 and
			// current index 5: index is 4, so views 0, 1 and 2 get campaigns 6, 4 and 5.
			int campaignIndex = index + ((-index + i) % CampaignViews.Length + CampaignViews.Length) % CampaignViews.Length;

			MapCampaignView campaignView = CampaignViews[i];
			campaignView.transform.localPosition = new Vector3(CampaignWidth * campaignIndex, 0f, 0f);

			if (campaignIndex < 0 || campaignIndex >= Campaigns.Count)
			{
				campaignView.gameObject.SetActive(false);
				continue;
			}
			else
			{
				campaignView.gameObject.SetActive(true);
				if (campaignView.CampaignID != Campaigns[campaignIndex].ID)
				{
					campaignView.Initialize(Campaigns[campaignIndex]);
					campaignView.name = "Campaign " + Campaigns[campaignIndex].ID;
					campaignView.IsLocked = Managers.Mission.IsCampaignLocked(Campaigns[campaignIndex].ID);

					// Initialize map nodes
					for (int j = 0; j < campaignView.Nodes.Length; j++)
					{
						MapNodeView node = campaignView.Nodes[j];
						// Chains the nodes. A campaign's first node links to the last node of the
						// view one slot to the left, which by the modulo mapping holds campaign
						// index - 1. The first campaign's first node has no predecessor.
						if (j > 0)
						{
							node.PreviousNode = campaignView.Nodes[j - 1];
						}
						else if (campaignIndex > 0)
						{
							MapCampaignView prevCampaignView = CampaignViews[(i - 1 + CampaignViews.Length) % CampaignViews.Length];
							node.PreviousNode = prevCampaignView.Nodes[prevCampaignView.Nodes.Length - 1];
						}
						else
						{
							node.PreviousNode = null;
						}

						var missionData = Managers.Mission.UnlockedMissionData(node.MissionID);
						node.IsLocked = missionData == null;
						node.Mastery = (missionData == null) ? 0 : missionData.Level - 1;
						// The just-unlocked mission is shown locked until UnlockRoutine animates
						// it. If it opens a campaign, the whole view is locked too and remembered
						// for the campaign unlock.
						if (node.MissionID == _unlockedMissionID)
						{
							node.IsLocked = true;
							_unlockedNode = node;

							if (node.IsFirstMissionInCampaign)
							{
								campaignView.IsLocked = true;
								_unlockedCampaign = campaignView;
							}
						}
						if (node.MissionID == _masteryMissionID)
						{
							// Only mastery values 3, 6, 9 and 12 get a pre-animation state and a
							// recorded node. UnlockRoutine's switch must match these, including
							// the OnyxMasteryEnabled split at 9.
							switch (node.Mastery)
							{
							case 3:
								node.SetStateBeforeMasteryBronzeToSilver();
								_masteryNode = node;
								break;
							case 6:
								node.SetStateBeforeMasterySilverToGold();
								_masteryNode = node;
								break;
							case 9:
								if (Managers.Player.ConfigData.OnyxMasteryEnabled)
								{
									node.SetStateBeforeMasteryGoldToOnyx();
								}
								else
								{
									node.SetStateBeforeMasteryGoldComplete();
								}
								_masteryNode = node;
								break;
							case 12:
								node.SetStateBeforeMasteryOnyxComplete();
								_masteryNode = node;
								break;
							}
						}

						node.SetOnAction((missionID, campaignID) => mapNodeTap(missionID, campaignID));
					}
				}
			}
		}
		// Snaps the container so the current campaign sits at x 0. The collider centre below
		// follows it in container space.
		Container.localPosition = new Vector3(-(CurrentCampaignIndex * CampaignWidth), 0, 0);
		OnScrollUpdate();
		updateCampaignDisplay();
		updateMapUI();

		// Reset collider position
		Container.GetComponent<BoxCollider>().center = new Vector3(CampaignWidth * (CurrentCampaignIndex), 0f, 0f);

		// Store index of unlocked campaign
		if (!Managers.Mission.IsCampaignLocked(CurrentCampaignID))
		{
			CurrentUnlockedCampaignIndex = CurrentCampaignIndex;
		}

		// Unload unused assets, when we're cycling new maps
		if (oldIndex != CurrentCampaignIndex)
		{
			// oldIndex defaults to -1, so the call from Init always unloads.
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Example with width 10 and x -13: currentIndex is 1.3, left is 1 (odd) and right is 2 (even),
	/// giving oddWeight 0.7 and evenWeight 0.3. On a whole index, left and right coincide, one set
	/// gets -1 and weight 0, and the other is forced to weight 1.
	/// </summary>
	private void OnScrollUpdate()
	{
		float currentIndex = -(Container.localPosition.x / CampaignWidth);
		int leftIndex = Mathf.Clamp(Mathf.FloorToInt(currentIndex), 0, Campaigns.Count - 1);
		int rightIndex = Mathf.Clamp(Mathf.CeilToInt(currentIndex), 0, Campaigns.Count - 1);
		_oddIndex = -1;
		_evenIndex = -1;
		if (leftIndex % 2 == 0)
		{
			_evenIndex = leftIndex;
		}
		else
		{
			_oddIndex = leftIndex;
		}
		if (rightIndex % 2 == 0)
		{
			_evenIndex = rightIndex;
		}
		else
		{
			_oddIndex = rightIndex;
		}
		updateCampaignDisplay();


		float oddWeight = _oddIndex < 0 ? 0f : 1f - Mathf.Abs(currentIndex - _oddIndex);
		float evenWeight = _evenIndex < 0 ? 0f : 1f - Mathf.Abs(currentIndex - _evenIndex);
		if (oddWeight == 0f)
		{
			evenWeight = 1f;
		}
		if (evenWeight == 0f)
		{
			oddWeight = 1f;
		}

		float offset = -OddTitleFrame.dimensions.y * 0.01f - TitleFrameOffsetY;
		// A frame sits at 0 at weight 1 and slides down to offset once weight is 0.75 or less; at
		// weight 0.875 it sits at half of offset.
		float posY = Mathf.Clamp(offset * (4f - 4f * oddWeight), offset, 0f);
		OddTitleFrame.transform.localPosition = new Vector3(0, posY, 0);

		offset = -EvenTitleFrame.dimensions.y * 0.01f - TitleFrameOffsetY;
		posY = Mathf.Clamp(offset * (4f - 4f * evenWeight), offset, 0f);
		EvenTitleFrame.transform.localPosition = new Vector3(0, posY, 0);

		// For alternating map themes
		bool swapAlpha = CurrentCampaignIndex % 2 == 1;

		// The set matching the current index's parity goes to z -2 and -3 and fades with its
		// weight, while the other set stays opaque. Sky alpha 2w - 0.5 reaches 0 at weight 0.25,
		// and background alpha 4w - 2 reaches 0 at weight 0.5.
		EvenSky.color = swapAlpha ? Color.white : new Color(1f, 1f, 1f, 2 * evenWeight - 0.5f);
		EvenSky.transform.localPosition = new Vector3(0f, 0f, swapAlpha ? CURRENT_SKY_POS_Z : -2f);
		OddSky.color = swapAlpha ? new Color(1f, 1f, 1f, 2 * oddWeight - 0.5f) : Color.white;
		OddSky.transform.localPosition = new Vector3(0f, 0f, swapAlpha ? -2f : CURRENT_SKY_POS_Z);

		OddBackgroundContainer.alpha = swapAlpha ? 4f * oddWeight - 2f : 1f;
		OddBackgroundContainer.transform.localPosition = new Vector3(0f, 0f, swapAlpha ? -3f : CURRENT_BG_POS_Z);
		EvenBackgroundContainer.alpha = swapAlpha ? 1f : 4f * evenWeight - 2f;
		EvenBackgroundContainer.transform.localPosition = new Vector3(0f, 0f, swapAlpha ? CURRENT_BG_POS_Z : -3f);
	}

	// ------------------------ DRAG BEHAVIORS ------------------------

	public void SetOnMapNodeTap(Action<int, int> callback)
	{
		_OnMapNodeTap = callback;
	}

	private void mapNodeTap(int missionID, int campaignID)
	{
		if (_OnMapNodeTap != null)
		{
			_OnMapNodeTap(missionID, campaignID);
		}
	}

	/// <summary>
	/// Plays the mission unlock first, then any mastery upgrade. Each part runs only if OnScrollEnd
	/// found its node.
	/// </summary>
	public IEnumerator UnlockRoutine()
	{
		if (_unlockedNode != null)
		{
			_unlockedMissionID = 0;

			// Campaign Unlocking
			if (_unlockedCampaign)
			{
				// Campaign unlock: draw the path out of the current campaign's last node, scroll
				// to the unlocked campaign, then play its unlock tween and wait for its duration.
				var previousNode = CurrentCampaignView.Nodes[CurrentCampaignView.Nodes.Length - 1];
				yield return StartCoroutine(previousNode.ShowOutPathRoutine());

				int index = Campaigns.FindIndex(x => x.ID == _unlockedCampaign.CampaignID);
				var tween = _unlockedCampaign.UnlockTween();
				yield return StartCoroutine(ScrollToIndex(index));
				tween.play();
				yield return new WaitForSeconds(tween.duration);
				_unlockedCampaign = null;

				StartCoroutine(Managers.Audio.PlaySoundWithDelay("Map/lanvimex_adventure_level_unlock", false, 0.2f));
			}
			else
			{
				if (_unlockedNode.PreviousNode)
				{
					yield return StartCoroutine(_unlockedNode.PreviousNode.ShowOutPathRoutine());
				}

				StartCoroutine(Managers.Audio.PlaySoundWithDelay("Map/lanvimex_adventure_level_unlock", false, 0.6f));
			}
			yield return StartCoroutine(_unlockedNode.ShowInPathRoutine());
			yield return StartCoroutine(_unlockedNode.UnlockRoutine());

			_unlockedNode = null;
		}

		if (_masteryNode != null)
		{
			_masteryMissionID = 0;
			AbstractGoTween tween = null;

			switch (_masteryNode.Mastery)
			{
			case 3:
				tween = _masteryNode.MasteryBronzeToSilverTween();
				break;
			case 6:
				tween = _masteryNode.MasterySilverToGoldTween();
				break;
			case 9:
				if (Managers.Player.ConfigData.OnyxMasteryEnabled)
				{
					tween = _masteryNode.MasteryGoldToOnyxTween();
				}
				else
				{
					tween = _masteryNode.MasteryGoldCompleteTween();
				}
				break;
			case 12:
				tween = _masteryNode.MasteryOnyxCompleteTween();
				break;
			}

			if (tween != null)
			{
				tween.play();
				yield return new WaitForSeconds(tween.duration);
			}

			_masteryNode = null;
		}
	}

	public void OnDragStart()
	{
		// Not used
	}

	/// <summary>
	/// A negative swipe x targets the previous index, a positive one the next index, and zero snaps
	/// to the nearest campaign.
	/// </summary>
	public void OnDragEnd()
	{
		Vector2 swipeVector = Container.GetComponent<tk2dUIDragItem>().swipeVector;
		if (swipeVector.x < 0)
		{
			StartCoroutine(ScrollLeft());
		}
		else if (swipeVector.x > 0)
		{
			StartCoroutine(ScrollRight());
		}
		else
		{
			StartCoroutine(ScrollToClosest());
		}
	}

	public void OnDragMove()
	{
		// Allows half a campaign of overscroll at each end. For example, width 10 with 4 campaigns
		// keeps x within [-35, 5].
		if (Container.localPosition.x > CampaignWidth * 0.5f)
		{
			Container.localPosition = new Vector3(CampaignWidth * 0.5f, 0, 0);
		}
		else if (Container.localPosition.x < -CampaignWidth * (Campaigns.Count - 0.5f))
		{
			Container.localPosition = new Vector3(-CampaignWidth * (Campaigns.Count - 0.5f), 0, 0);
		}
		OnScrollUpdate();
	}

	// ------------------------ SCROLLING ANIMATIONS ------------------------

	public void ScrollToNextCampaign(Action callback = null)
	{
		StartCoroutine(ScrollRight(callback));
	}

	public void ScrollToPreviousCampaign(Action callback = null)
	{
		StartCoroutine(ScrollLeft(callback));
	}

	private IEnumerator ScrollLeft(Action callback = null)
	{
		return ScrollToIndex(CurrentCampaignIndex - 1, callback);
	}

	private IEnumerator ScrollRight(Action callback = null)
	{
		return ScrollToIndex(CurrentCampaignIndex + 1, callback);
	}

	private IEnumerator ScrollToClosest(Action callback = null)
	{
		return ScrollToIndex(Mathf.RoundToInt(-Container.localPosition.x / CampaignWidth), callback);
	}

	private IEnumerator ScrollToIndex(int index, Action callback = null)
	{
		// Duration is the distance divided by 25 units per second, with a minimum of 0.1 s; 10
		// units takes 0.4 s.
		index = Mathf.Clamp(index, 0, Campaigns.Count - 1);
		float targetPosX = -(CampaignWidth * index);
		float currentPosX = Container.localPosition.x;
		float duration = Mathf.Max(Mathf.Abs(targetPosX - currentPosX) / 25f, 0.1f);

		// Input is disabled for the tween, and OnScrollUpdate runs on each tween update. The new
		// index is committed only after the wait.
		Container.GetComponent<tk2dUIItem>().enabled = false;
		GoTween tween = new GoTween(Container, duration, new GoTweenConfig().localPosition(new Vector3(targetPosX, 0f, 0f)).setEaseType(GoEaseType.QuadInOut));
		tween.setOnUpdateHandler(x => OnScrollUpdate());
		Go.addTween(tween);
		yield return new WaitForSeconds(duration);
		Container.GetComponent<tk2dUIItem>().enabled = true;

		int oldIndex = CurrentCampaignIndex;
		CurrentCampaignIndex = index;
		OnScrollEnd(oldIndex);

		if (callback != null)
		{
			callback();
		}
	}

	public void GoToIndex(int targetIndex)
	{
		// Out-of-range targets are ignored. Otherwise the running container tweens are stopped and
		// the map jumps without animation.
		if (targetIndex < 0 || targetIndex > Campaigns.Count - 1)
		{
			return;
		}
		else
		{
			Go.killAllTweensWithTarget(Container);

			int oldIndex = CurrentCampaignIndex;
			CurrentCampaignIndex = targetIndex;
			OnScrollEnd(oldIndex);
		}
	}

	public void GoToCampaign(int CampaignID)
	{
		Go.killAllTweensWithTarget(Container);
		int targetIndex = Campaigns.FindIndex(x => x.ID == CampaignID);
		if (targetIndex >= 0)
		{
			GoToIndex(targetIndex);
		}
	}

	public AbstractGoTween ScrollLeftTween()
	{
		StartCoroutine(ScrollLeft());
		// The scroll itself runs in the coroutine. The returned tween only carries a 1 s duration
		// and animates no property.
		return new GoTween(Container.transform, 1f, new GoTweenConfig().setEaseType(GoEaseType.QuadInOut));
	}

	public AbstractGoTween ScrollRightTween()
	{
		StartCoroutine(ScrollRight());
		return new GoTween(Container.transform, 1f, new GoTweenConfig().setEaseType(GoEaseType.QuadInOut));
	}

	private void updateMapUI()
	{
		PreviousButton.gameObject.SetActive(CurrentCampaignIndex > 0);
		NextButton.gameObject.SetActive(CurrentCampaignIndex < Campaigns.Count - 1);
	}

	private void updateCampaignDisplay()
	{
		if (_oddIndex < 0)
		{
			OddTitleFrame.gameObject.SetActive(false);
			OddBackgroundContainer.gameObject.SetActive(false);
			OddSky.gameObject.SetActive(false);
		}
		else
		{
			OddTitleFrame.gameObject.SetActive(true);
			OddBackgroundContainer.gameObject.SetActive(true);
			OddSky.gameObject.SetActive(true);
			// Title and background are rebuilt only when the campaign shown by this set changes,
			// not on every scroll update.
			if (Campaigns[_oddIndex].ID != OddTitleFrame.CampaignID)
			{
				OddTitleFrame.Init(Campaigns[_oddIndex], 0);

				// Set map theme based on sky image
				setBackground(OddSky, OddBackgroundContainer, Campaigns[_oddIndex], Campaigns[_oddIndex].SkyImage);
			}
		}

		if (_evenIndex < 0)
		{
			EvenTitleFrame.gameObject.SetActive(false);
			EvenBackgroundContainer.gameObject.SetActive(false);
			EvenSky.gameObject.SetActive(false);
		}
		else
		{
			EvenTitleFrame.gameObject.SetActive(true);
			EvenBackgroundContainer.gameObject.SetActive(true);
			EvenSky.gameObject.SetActive(true);
			if (Campaigns[_evenIndex].ID != EvenTitleFrame.CampaignID)
			{
				EvenTitleFrame.Init(Campaigns[_evenIndex], 0);

				// Set map theme based on sky image
				setBackground(EvenSky, EvenBackgroundContainer, Campaigns[_evenIndex], Campaigns[_evenIndex].SkyImage);
			}
		}
	}

	private void setBackground(tk2dTiledSprite skySprite, MapBackground backgroundContainer, Campaign campaign, string skyImage)
	{
		// Only the first character is lower-cased: "Desert" becomes "sky_desert".
		string skyImageName = "sky_" + skyImage.Substring(0, 1).ToLower() + skyImage.Substring(1);
		ScreenUtil.SetSprite(skySprite, skyImageName, campaign.BundleID, "Islands", (image) =>
		{
			// Sets the sprite from CampaignSpriteCollection whenever the sky isn't already showing
			// that name.
			if (skySprite.CurrentSprite.name != skyImageName)
			{
				skySprite.SetSprite(CampaignSpriteCollection, skyImageName);
			}
		});

		backgroundContainer.Init(campaign);
	}
}
