/*
 * Loads both popups once on Start and keeps them across hides with DontDestroyOnHide, so the
 * button handlers reshow the same instances.
 */
using UnityEngine;

public class WatchAdsButton : MonoBehaviour
{
	private WatchAdsPopup _watchAdsPopup;
	private LootBoosterPopup _lootBoosterPopup;


	void Start()
	{
		_watchAdsPopup = Managers.Popup.Load<WatchAdsPopup>(null).Init("Home Screen");
		_watchAdsPopup.DontDestroyOnHide = true;

		_lootBoosterPopup = Managers.Popup.Load<LootBoosterPopup>(null).Init("Home Screen");
		_lootBoosterPopup.DontDestroyOnHide = true;

	}

	public void OnShowAds()
	{
		_watchAdsPopup.Show();	
	}

	public void OnShowLootBoost()
	{
		_lootBoosterPopup.Show();	
	}
}
