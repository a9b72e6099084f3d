/*
 * Shows one service item in a panel: icon, name, description, quantity or consume progress, level
 * requirement and a decay countdown. initialize takes either an item ID, which it looks up, or the
 * data itself. It then fills only the optional inspector fields that are assigned. The countdown
 * is seeded in initialize and kept current by Update. ShowInfo hands the current model to the
 * action stored by SetOnShowInfo.
 */
using System;
using UnityEngine;
using TMPro;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

public class ItemView : MonoBehaviour
{
	public AssetPrefab IconAsset;
	public TextMeshPro TitleText;
	public TextMeshPro DescriptionText;
	public TextMeshPro QuantityText;
	public tk2dUIProgressBar QuantityProgress;
	public TextMeshPro RestrictionText;
	public tk2dBaseSprite Frame;
	public GameObject TimerFrame;
	public TextMeshPro TimerText;
	public bool ShowLargeVersion;
	
	public int itemID { get; private set; }
	public ServiceItemData model { get; private set; }
	/// <summary>
	/// Seconds until the item decays, computed as DecayTime minus GameTime.seconds. initialize sets
	/// it only when TimerFrame is assigned; Update also recomputes it.
	/// </summary>
	public long timeRemaining { get; private set; }
	
	#region MonoBehaviour
	/// <summary>
	/// The first tests return before model is read while no item is shown or timeRemaining is zero
	/// or below, as it is before any item with a decay time is shown. The last skips redrawing
	/// until GameTime.seconds moves on.
	/// </summary>
	private void Update()
	{
		if (model == null || timeRemaining <= 0 || timeRemaining == (model.DecayTime - GameTime.seconds))
			return;
		
		// Example: DecayTime 1000 and GameTime.seconds 940 give 60. The value is redrawn each
		// second until it reaches zero or below, is drawn once more, and Update then stops
		// recomputing it.
		timeRemaining = model.DecayTime - GameTime.seconds;
		RefreshCountdownDisplay();
	}
	
	private void RefreshCountdownDisplay()
	{
		if (TimerText == null)
			return;
		
		ScreenUtil.ShowCountdown(TimerText, timeRemaining, LocalizationUtil.LocalizeUI("Expired"), string.Empty, false, true);
	}
	#endregion
	
	#region Interaction
	private Action<ServiceItemData> _OnShowInfo;
	#endregion
	
	#region Methods
	public void initialize(int ItemID)
	{
		// Looks the item up by ID and passes the result to the data overload, where a null result
		// gets the empty-state display.
		initialize(Managers.Items.GetItem(ItemID));
	}
	
	public void initialize(ServiceItemData data)
	{
		// model is set before the null test, so after initialize(null) Update and ShowInfo see
		// null, while itemID and timeRemaining keep their earlier values.
		model = data;
		
		// Check default condition and show default.
		if (data == null)
		{
			if (TimerFrame != null)
				TimerFrame.SetActive(false);
			if (IconAsset != null)
				IconAsset.gameObject.SetActive(false);
			if (QuantityProgress != null)
			{
				QuantityProgress.gameObject.SetActive(false);
				if (QuantityText != null)
					QuantityText.gameObject.SetActive(false);
			}
			if (RestrictionText != null)
				RestrictionText.gameObject.SetActive(false);
			
			if (TitleText != null)
				TitleText.text = LocalizationUtil.LocalizeUI("No Items");
			if (DescriptionText != null)
				DescriptionText.text = LocalizationUtil.LocalizeMessage("Play the game to earn new items.", "No Item Message");
			return;
		}
		
		itemID = data.ItemID;
		
		// Basic material.
		if (TimerFrame != null)
		{
			timeRemaining = model.DecayTime - GameTime.seconds;
			TimerFrame.SetActive(model.DecayTime > 0);
			if (TimerFrame.activeSelf)
				RefreshCountdownDisplay();
		}
		if (IconAsset != null)
		{
			// The large prefab is used first when ShowLargeVersion is set, then the normal prefab,
			// then an icon from the item's bundle. Only the bundle path sets OnIconLoaded as the
			// callback; the prefab paths pass null to SetCallback before loading.
			if (ShowLargeVersion == true && data.AssetPrefabLarge != null)
			{
				IconAsset.SetCallback(null);
				IconAsset.LoadAsset(data.AssetPrefabLarge, "Prefabs/", "Prefabs/LoadWheel");
			}
			else if (data.AssetPrefab != null)
			{
				IconAsset.SetCallback(null);
				IconAsset.LoadAsset(data.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
			}
			else
			{
				IconAsset.SetCallback(OnIconLoaded);
				IconAsset.LoadAsset("ItemIcon", data.IconBundleID, "Prefabs/", "Prefabs/LoadWheel");
			}
		}
		if (TitleText != null)
			TitleText.text = data.Name;
		if (DescriptionText != null)
		{
			DescriptionText.text = data.Description;
			if (data.ActivatedDate != string.Empty)
				DescriptionText.text += LocalizationUtil.LocalizeUI("\n\nActivated") + ": " + data.ActivatedDate;
		}
		
		// Quantity.
		if (QuantityText != null)
		{
			QuantityText.text = data.Quantity.ToString();
			QuantityText.transform.parent.gameObject.SetActive(true);
		}
		if (QuantityProgress != null)
		{
			// Items with a ConsumeQuantity show the bar instead of the number. With
			// ConsumeQuantity 5 and Quantity 3 the bar is filled to 3 of 5 and the text's parent
			// is hidden.
			if (data.ConsumeQuantity > 0)
			{
				QuantityProgress.MaxValue = data.ConsumeQuantity;
				QuantityProgress.Value = data.Quantity;
				QuantityProgress.gameObject.SetActive(true);
				if (QuantityText != null)
					QuantityText.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				QuantityProgress.gameObject.SetActive(false);
				if (QuantityText != null)
					QuantityText.transform.parent.gameObject.SetActive(true);
			}
		}
		
		// Restriction.
		if (RestrictionText != null)
		{
			if (data.LevelReq > 0)
			{
				// {x} in the localized template is replaced with the level, so LevelReq 12 gives
				// "Must be Level 12 to use." with the fallback text. At 0 or below the old text
				// stays but the object is hidden.
				string replacement = LocalizationUtil.getLocalizedString("Messages/Item Level Message", "Must be Level {x} to use.");
				replacement = replacement.Replace("{x}", data.LevelReq.ToString());
				RestrictionText.text = replacement;
			}
			
			RestrictionText.gameObject.SetActive(data.LevelReq > 0);
		}
	}
	
	private void OnIconLoaded(GameObject go)
	{
		if (go != null)
		{
			// Callback for the bundle load only. The large sprite name is the icon name plus
			// "_large", and the plain name is passed as well. A null object leaves the icon
			// untouched.
			string spriteName = ShowLargeVersion == true ? model.Icon + "_large" : model.Icon;
			ScreenUtil.SetSprite((tk2dBaseSprite)go.GetComponent<tk2dSprite>(), spriteName, model.Icon);
			go.SetActive(true);
		}
	}
	#endregion
	
	#region Interaction behaviors
	public void SetOnShowInfo(Action<ServiceItemData> onShowInfo)
	{
		_OnShowInfo = onShowInfo;
	}
	
	public void ShowInfo()
	{
		if (_OnShowInfo != null)
			_OnShowInfo(model);
	}
	#endregion
}
