/*
 * HUD header with the player name, XP bar and the current deck commander's portrait. Start fills
 * it without animation, and later PLAYER_DATA_UPDATED and DECK_UPDATED messages refresh it. A tap
 * runs a custom callback if one is set, and otherwise opens the player profile popup.
 */
using UnityEngine;
using TMPro;

public class PlayerHUD : MonoBehaviour {
	public TextMeshPro NameText;
	public tk2dSprite Portrait;
	public TextMeshPro LevelText;
	public XPProgressBar ProgressBar;

	public GameObject PlayerProfilePrefab;

	private System.Action _OnTap;

	void Awake() {
		Messenger.AddListener("PLAYER_DATA_UPDATED", updatePlayerHUD);
		Messenger.AddListener("DECK_UPDATED", updateLeaderPortrait);
	}

	void OnDestroy() {
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", updatePlayerHUD);
		Messenger.RemoveListener("DECK_UPDATED", updateLeaderPortrait);
	}

	void Start () {
		updatePlayerHUD(false);
		updateLeaderPortrait();
	}

	public void SetOnTap(System.Action onTap) {
		_OnTap = onTap;
	}

	public void OnTap() {
		if (_OnTap != null) {
			_OnTap();
		} else {
			var popup = Managers.Popup.Load<PlayerProfilePopup>(PlayerProfilePrefab);
			popup.Init(0).Show();
		}
	}

	private void updatePlayerHUD() {
		updatePlayerHUD(true);
	}
	
	private void updatePlayerHUD(bool animate) {
		NameText.text = Managers.Player.PlayerName;
		// The animation runs as a coroutine, which Unity cannot start on an inactive object, so an
		// inactive HUD sets level and XP directly.
		if (gameObject.activeInHierarchy && animate) {
			StartCoroutine(ProgressBar.ValueTo(Managers.Player.Level, Managers.Player.XP));
		} else {
			ProgressBar.Level = Managers.Player.Level;
			ProgressBar.XP = Managers.Player.XP;
		}
	}

	private void updateLeaderPortrait() {
		var card = Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID);
		LanviMex.Utils.ScreenUtil.SetSprite(Portrait, card.LeaderPictureHUD, card.BundleID, "LeadersBosses");
	}
}
