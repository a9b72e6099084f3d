/*
 * Shows two side-by-side lists of hero squad bonuses, one for the local player and one for an
 * opponent, each filled from an asynchronous squad request. Init resets both sides and names them;
 * OnAfterShow then starts a request for each side not yet marked initialized. Each request
 * callback stores that side's commanders and its "drop" boost total, sets the side's initialized
 * flag and hands off to a show method. The show method adds one row per non-drop boost and a
 * separate total row for the drop bonus. In a non-PvP battle the opponent side is filled at once
 * with an empty squad, so no opponent request is made.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using LanviMex;
using TMPro;
using UnityEngine;

/// <summary>
/// Summary popup for hero vignette battles
/// </summary>
/// 
public class HeroSquadBattlePopup : Popup
{

	#region Inspector Fields

	/// <summary>
	/// Player-side widgets; the opponent widgets below mirror them one for one, and the player and
	/// opponent code paths touch only their own set.
	/// </summary>
	public TextMeshPro PlayerNameText;
	public tk2dUIScrollableArea PlayerBonusScroller;
	public tk2dUILayoutContainerSizer PlayerBonusContainer;
	public TextMeshPro PlayerNoEntriesText;
	public HeroSquadBonusRow PlayerItemDropBonus;
	public GameObject PlayerLoading;

	public TextMeshPro OpponentNameText;
	public tk2dUIScrollableArea OpponentBonusScroller;
	public tk2dUILayoutContainerSizer OpponentBonusContainer;
	public TextMeshPro OpponentNoEntriesText;
	public HeroSquadBonusRow OpponentItemDropBonus;
	public GameObject OpponentLoading;

	/// <summary>
	/// Instantiated once for every displayed non-drop boost, on either side.
	/// </summary>
	public GameObject BonusEntryPrefab;

	#endregion

	/// <summary>
	/// Per-side state: commander list, aggregated drop boost (null when the response has none) and
	/// a flag that stops OnAfterShow from requesting a side again.
	/// </summary>
	private int _opponentID;
	private List<ServiceDeckCommanderData> _opponentCommanders;
	private ServiceHeroTrainingBoostLevelData _opponentTotalDropBonus;
	private bool _opponentInitialized;
	private List<ServiceDeckCommanderData> _playerCommanders;
	private ServiceHeroTrainingBoostLevelData _playerTotalDropBonus;
	private bool _playerInitialized;

	/// <summary>
	/// Returns this so the call can be chained after loading the popup; call it before showing,
	/// because OnAfterShow relies on the flags it resets.
	/// </summary>
	public HeroSquadBattlePopup Init (int opponentID, string opponentName, bool isPvP)
	{

		// call parent class implementation of Init()
		base.Init();

		// Loading spinners, "no entries" texts and drop rows start hidden; each is shown later
		// only by the load and show methods.
		this.OpponentLoading.SetActive(false);
		this.OpponentNoEntriesText.gameObject.SetActive(false);
		this.OpponentItemDropBonus.gameObject.SetActive(false);
		this.PlayerLoading.SetActive(false);
		this.PlayerNoEntriesText.gameObject.SetActive(false);
		this.PlayerItemDropBonus.gameObject.SetActive(false);

		// Clears any data from an earlier use of this popup so both sides are fetched again.
		this._opponentID = opponentID;
		this._opponentCommanders = null;
		this._opponentTotalDropBonus = null;
		this._opponentInitialized = false;
		this._playerCommanders = null;
		this._playerTotalDropBonus = null;
		this._playerInitialized = false;

		PlayerNameText.text = Managers.Player.PlayerName;
		OpponentNameText.text = opponentName;

		// A non-PvP opponent has no squad to fetch: it gets an empty list and is marked
		// initialized, so showEnemySquad shows only the "no entries" text and OnAfterShow skips
		// loadOpponentSquad.
		if (!isPvP && !this._opponentInitialized) {
			this._opponentCommanders = new List<ServiceDeckCommanderData> ();
			this._opponentInitialized = true;
			this.showEnemySquad ();

		}
		return this;
	}

	/// <summary>
	/// Runs after the popup is visible; a side is requested only if Init did not already fill it.
	/// </summary>
	public override void OnAfterShow ()
	{
		base.OnAfterShow();
		if (!this._opponentInitialized) {
			this.loadOpponentSquad ();
		}
		if (!this._playerInitialized) {
			this.loadPlayerSquad();
		}
	}

	/// <summary>
	/// Shows the spinner while the request is pending and hides it in the callback, whatever the
	/// result.
	/// </summary>
	private void loadOpponentSquad() {
		OpponentLoading.SetActive(true);
		Managers.HeroTraining.GetHeroSquad(_opponentID, (HeroSquadResponse response) => {
			OpponentLoading.SetActive(false);
			if (response.Response.Result) {
				_opponentCommanders = response.squad;
				// Only the first boost total typed "drop" is kept; if none matches, the drop row
				// stays hidden.
				foreach (var t in response.boostTotals) {
					if (t.BoostType == "drop") {
						_opponentTotalDropBonus = t;
						break;
					}
				}
			} else {
				// A failed request still marks the side initialized and renders an empty list, so
				// the "no entries" text appears instead of a spinner.
				_opponentCommanders = new List<ServiceDeckCommanderData>();
			}
			_opponentInitialized = true;
			showEnemySquad();
		});
	}

	/// <summary>
	/// Same flow as loadOpponentSquad, but fetches the squad of the logged-in player's own user ID.
	/// </summary>
	private void loadPlayerSquad() {
		PlayerLoading.SetActive(true);
		Managers.HeroTraining.GetHeroSquad(Managers.Player.UserID, (HeroSquadResponse response) => {
			PlayerLoading.SetActive(false);
			if (response.Response.Result) {
				_playerCommanders = response.squad;
				foreach (var t in response.boostTotals) {
					if (t.BoostType == "drop") {
						_playerTotalDropBonus = t;
						break;
					}
				}
			} else {
				_playerCommanders = new List<ServiceDeckCommanderData>();
			}
			_playerInitialized = true;
			showPlayerSquad();
		});
	}

	private void showPlayerSquad() {
		var displayedCount = 0;
		// Example: a commander whose current training level gives attack, defense and drop boosts
		// adds two rows; drop boosts appear only in the summed row at the end.
		foreach (var commander in this._playerCommanders) {
			var commanderTraining = Managers.HeroTraining.GetBoostLevels(commander.CardID);
			var boosts = Managers.HeroTraining.GetBoostsForLevel(commander.CardID, commander.TrainingLevel);
			foreach (var boost in boosts) {
				if (boost.BoostType != "drop") {
					var bonus = (Instantiate(BonusEntryPrefab) as GameObject).GetComponent<HeroSquadBonusEntry>();
					bonus.Init(commander, boost);
					PlayerBonusContainer.AddLayout(bonus.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
					displayedCount++;
				}
			}
		}
		// The scroll length is the measured content plus the container's vertical margin, so the
		// last row is not cut off at the bottom.
		PlayerBonusScroller.ContentLength = PlayerBonusScroller.MeasureContentLength() + PlayerBonusContainer.margin.y; 
		// Sets the container's local y to 0 and keeps x and z, so the list starts from its top.
		PlayerBonusContainer.transform.localPosition = new Vector3(PlayerBonusContainer.transform.localPosition.x, 0, PlayerBonusContainer.transform.localPosition.z);
		// show/hide none text
		this.PlayerNoEntriesText.gameObject.SetActive(displayedCount == 0);
		// update drop bonus if available
		if (this._playerTotalDropBonus != null) {
			// The drop row shows the squad total from the response, not a sum worked out here.
			this.PlayerItemDropBonus.Init(this._playerTotalDropBonus);
			this.PlayerItemDropBonus.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Mirror of showPlayerSquad for the opponent widgets; with an empty commander list it adds no
	/// rows and shows the "no entries" text.
	/// </summary>
	private void showEnemySquad() {
		var displayedCount = 0;
		foreach (var commander in this._opponentCommanders) {
			var commanderTraining = Managers.HeroTraining.GetBoostLevels(commander.CardID);
			var boosts = Managers.HeroTraining.GetBoostsForLevel(commander.CardID, commander.TrainingLevel);
			foreach (var boost in boosts) {
				if (boost.BoostType != "drop") {
					var bonus = (Instantiate(BonusEntryPrefab) as GameObject).GetComponent<HeroSquadBonusEntry>();
					bonus.Init(commander, boost);
					OpponentBonusContainer.AddLayout(bonus.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
					displayedCount++;
				}
			}
		}
		OpponentBonusScroller.ContentLength = OpponentBonusScroller.MeasureContentLength() + OpponentBonusContainer.margin.y; 
		OpponentBonusContainer.transform.localPosition = new Vector3(OpponentBonusContainer.transform.localPosition.x, 0, OpponentBonusContainer.transform.localPosition.z);
		// show/hide none text
		this.OpponentNoEntriesText.gameObject.SetActive(displayedCount == 0);
		// Stays hidden for non-PvP opponents and failed requests, because the drop total is null
		// in both cases.
		if (this._opponentTotalDropBonus != null) {
			this.OpponentItemDropBonus.Init(this._opponentTotalDropBonus);
			this.OpponentItemDropBonus.gameObject.SetActive (true);
		}
	}

}
