/*
 * Offers an ad-locked item in its ItemView and unlocks it, either directly when loot boost is
 * active or after a rewarded video. Each unlock path first hides the popup and does its work in a
 * one-shot on-hide callback. That callback ends by calling UseAdLockedItem behind a loading popup.
 */
using UnityEngine;

using LanviMex.Utils;
using Supersonic;
using Data = LanviMex.Data;

public class AdCratePopup : Popup {
	public ItemView ItemView;
	public TMPro.TextMeshPro[] ButtonTexts;
	
	public AdCratePopup Init(ServiceItemData item) {
		base.Init();
		ItemView.initialize(item);

		// Every button gets the same label, picked by the same loot-boost flag that ShowAdVideo
		// checks later.
		foreach (var ButtonText in ButtonTexts) {
			if (Managers.Player.UserData.LootBoostActive) {
				ButtonText.text = LocalizationUtil.LocalizeUI("Open");
			} else {
				ButtonText.text = LocalizationUtil.LocalizeUI("Watch!");
			}
		}

		return this;
	}

	public override void OnShow() {
		base.OnShow();
		Managers.Supersonic.CheckRewardedVideo();
	}

	public void ShowAdVideo() {
		if (Managers.Player.UserData.LootBoostActive) {
			// The callback clears itself first, so it runs only for this one Hide.
			setOnHide((a) => {
				setOnHide(null);

				var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"), null, null, false);
				Managers.Items.UseAdLockedItem(ItemView.model.ItemID, (b) => {
					loading.Hide();
				});
			});
			Hide();
		} else if (Managers.Supersonic.rewardedVideoAvailability) {
			setOnHide((a) => {
				setOnHide(null);

				Managers.Audio.PauseMusic();
				// Music stays paused until the video callback fires. Only then does the thank-you
				// message appear, and closing it starts the unlock request.
				Managers.Supersonic.StartRewardVideo("Ad Crate Popup", "AdRewardCrate", () => {
					Managers.Audio.ResumeMusic();
					Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Thanks for watching! Your reward has been unlocked!", "Ad Crate Unlocked Message"), null, (c) => {
						var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"), null, null, false);
						Managers.Items.UseAdLockedItem(ItemView.model.ItemID, (b) => {
							loading.Hide();
						});
					}, 0f, 0f);
				});
			});
			Hide();
		} else {
			// With no video ready, the popup stays open and only a message is shown.
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty), null, null, 4f, 0f);
		}
	}
}
