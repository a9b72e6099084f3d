/*
 * Switches the icon between its off and on screens by the player's boost level, refreshing on each
 * "PLAYER_DATA_UPDATED" message and unsubscribing on destroy.
 */
using UnityEngine;

public class WatchAdsIcon : MonoBehaviour
{
	public GameObject ScreenOn;
	public GameObject ScreenOff;

	public tk2dSprite NumberOnScreen;
	public Animator animator;

	// Use this for initialization
	void Awake()
	{
		ShowScreen();

		Messenger.AddListener("PLAYER_DATA_UPDATED", ShowScreen);

		// This runs after the first ShowScreen, so that call sets glow only when an animator was
		// assigned in the Inspector.
		this.animator = this.animator != null ? this.animator :
						base.GetComponentInChildren<Animator>();
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", ShowScreen);
	}

	void ShowScreen()
	{
		if(Managers.Player.BoostLevel == 0)
		{
			if(animator != null)
				animator.SetBool("glow", true);

			ScreenOff.SetActive(true);
			ScreenOn.SetActive(false);
		}
		else
		{
			ScreenOff.SetActive(false);
			ScreenOn.SetActive(true);

			if(animator != null)
				animator.SetBool("glow", false);

			switch(Managers.Player.BoostLevel)
			{
				case 1:
				case 2:
				case 3:
				case 4:
					NumberOnScreen.SetSprite("icon_ad_" + Managers.Player.BoostLevel);
					break;
				// Levels above 4, and negative levels, show icon_ad_5.
				default:
					NumberOnScreen.SetSprite("icon_ad_5");
					break;
			}
		}
	}
}
