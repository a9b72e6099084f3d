/*
 * Shows the points and the item that a challenge battle rewards. initialize hides both parts and
 * reveals each one only when its icon is available. The points part also needs nonzero reward
 * points and a points asset. While the display is enabled, the events update message rebuilds the
 * quantity texts from event data fetched again by ID.
 */
using LanviMex.Utils;
using static Managers;
using DorvaDex;
using DorvaDex.Data;
using TMPro;
using UnityEngine;

public class ChallengeRewardDisplay : MonoBehaviour
{
	public GameObject PointsDisplay;
	public AssetPrefab PointsIconAsset;
	public TextMeshPro PointsQuantityText;
	
	public GameObject ItemDisplay;
	public AssetPrefab ItemIconAsset;
	public TextMeshPro ItemQuantityText;

	private ServiceEventData model;
	
	public void initialize(ServiceEventData data)
	{
		model = data;
		
		//// Points display:
		PointsDisplay.SetActive(false);
		if (model.ChallengeData.BattleRewardPoints != 0 && model.PointsRewardAsset != null)
		{
			// Points asset has been defined; load up the prefab asset:
			PointsIconAsset.SetCallback((GameObject go) =>
			{
				PointsDisplay.SetActive(true);
			});
			PointsIconAsset.LoadAsset(model.PointsRewardAsset);
		}

		//// Item display:
		ItemDisplay.SetActive(false);
		if (model.ChallengeData.BattleRewardItemID != 0)
		{
			// Item reward:
			ServiceItemData rewardItem = Managers.Items.GetItem(model.ChallengeData.BattleRewardItemID);
			if (rewardItem != null)
			{
				if (rewardItem.AssetPrefab)
				{
					// Item prefab is available; generate the prefab for use:
					ItemDisplay.SetActive(true);
					ItemIconAsset.SetCallback(null);
					ItemIconAsset.LoadAsset(rewardItem.AssetPrefab);
				}
				else
				{
					// Item prefab was not defined; load the item icon sprite directly:
					ItemIconAsset.SetCallback((GameObject go) =>
					{
						if (go != null)
						{
							go.GetComponent<tk2dSprite>().SetSprite(rewardItem.Icon);
						}
						ItemDisplay.SetActive(true);
					});
					ItemIconAsset.LoadAsset("ItemIcon", rewardItem.IconBundleID);
				}
			}	
		}
        
        UpdateRewardQuantity();
	}

	void OnEnable()
	{
		Messenger.AddListener("EVENTS_UPDATED", UpdateRewardQuantity);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener("EVENTS_UPDATED", UpdateRewardQuantity);
	}

	public void UpdateRewardQuantity()
	{
		if (model == null)
		{
			return;
		}

		model = Managers.Events.GetEvent(model.EventID);
        
		// Update Quantities:
		ItemQuantityText.text = "x" + model.ChallengeData.BattleRewardItemAmount;

		// Update points display:
		string pointString = "+" + model.ChallengeData.BattleRewardPoints;
		// A bonus turns the points into a range, so 50 points with up to 30 bonus gives "+50-80".
		if (model.ChallengeData.BattleRewardMaxBonusPoints > 0)
		{
			pointString += "-" + (model.ChallengeData.BattleRewardPoints + model.ChallengeData.BattleRewardMaxBonusPoints); 
		}

		// Events without rankings put the localized "Level" text directly before the points
		// string, with no space between them.
		PointsQuantityText.text = model.HasRankings ? pointString : (LocalizationUtil.LocalizeUI("Level") + pointString);
	}
}
