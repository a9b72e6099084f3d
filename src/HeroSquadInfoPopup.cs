/*
 * Lists the bonuses of the logged-in player's own hero squad, loaded once and kept across later
 * showings of the popup. OnShow clears old rows while the Initialized flag is false, OnAfterShow
 * then requests the squad, and the callback fills the list and sets the flag. After that, showing
 * the popup again keeps the built rows without a new request. Non-drop boosts each get a row, and
 * the squad's summed drop boost gets its own row.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using LanviMex;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the bonuses of the player's hero squad
/// </summary>
/// 
public class HeroSquadInfoPopup : Popup
{
	
	
	#region Inspector Fields
	public tk2dUIScrollableArea BonusScroller;
	public tk2dUILayoutContainerSizer BonusContainer;
	public HeroSquadBonusRow ItemDropBonus;
	public GameObject Loading;
	public TextMeshPro NoEntriesText;

	public GameObject BonusEntryPrefab;

	#endregion
	
	private List<ServiceDeckCommanderData> _commanders;
	private ServiceHeroTrainingBoostLevelData _totalDropBonus;
	/// <summary>
	/// Public, so other code can set it back to false to force a reload the next time the popup is
	/// shown.
	/// </summary>
	public bool Initialized {get;set;}

	/// <summary>
	/// Initialized starts false on each new instance; Init does not reset it.
	/// </summary>
	void Awake() {
		this.Initialized = false;
	}
	/// <summary>
	/// Resets only what is visible; the loaded data and the Initialized flag are kept.
	/// </summary>
	public HeroSquadInfoPopup Init () {
		
		// call parent class implementation of Init()
		base.Init();
		
		this.Loading.SetActive(false);
		this.NoEntriesText.gameObject.SetActive(false);
		this.ItemDropBonus.gameObject.SetActive(false);

		return this;
	}

	public override void OnShow ()
	{
		base.OnShow();
		// Only before a successful load: destroys any rows left in the container and clears its
		// layout, so the next load does not stack new rows on old ones.
		if (!Initialized) {

			// Destroy any residual gameobjects from the container 
			foreach(Transform child in BonusContainer.transform)
			{
				Destroy(child.gameObject);
			}
			BonusContainer.Clear();
			this.Loading.SetActive(false);
			this.NoEntriesText.gameObject.SetActive(false);
			this.ItemDropBonus.gameObject.SetActive(false);
		}
	}

	public override void OnAfterShow ()
	{
		base.OnAfterShow();
		// Starts the request only if no earlier load has finished, which avoids duplicate rows on
		// repeated showings.
		if (!Initialized) {
			this.loadSquad ();
		}
	}

	private void loadSquad() {
		Loading.SetActive(true);
		Managers.HeroTraining.GetHeroSquad(Managers.Player.UserID, (HeroSquadResponse response) => {
			Loading.SetActive(false);
			// On failure the commander list is set to empty, so the "no entries" text is shown;
			// the flag is still set, so no retry happens on the next show.
			if (response.Response.Result) {
				_commanders = response.squad;
				foreach (var t in response.boostTotals) {
					if (t.BoostType == "drop") {
						_totalDropBonus = t;
						break;
					}
				}
			} else {
				_commanders = new List<ServiceDeckCommanderData>();
			}
			// Set before rendering; from then on OnShow no longer clears the container.
			Initialized = true;
			showPlayerSquad();
        });
	}

	private void showPlayerSquad() {
		var displayedCount = 0;
		foreach (var commander in this._commanders) {
			var commanderTraining = Managers.HeroTraining.GetBoostLevels(commander.CardID);
			var boosts = Managers.HeroTraining.GetBoostsForLevel(commander.CardID, commander.TrainingLevel);
			foreach (var boost in boosts) {
				// Drop boosts are left out here and shown only as the summed ItemDropBonus row.
				if (boost.BoostType != "drop") {
					var bonus = (Instantiate(BonusEntryPrefab) as GameObject).GetComponent<HeroSquadBonusEntry>();
					bonus.Init(commander, boost);
					BonusContainer.AddLayout(bonus.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
					displayedCount++;
				}
			}
		}
		// Content length is the measured rows plus the container's vertical margin; the container
		// is then placed at local y 0.
		BonusScroller.ContentLength = BonusScroller.MeasureContentLength() + BonusContainer.margin.y; 
		BonusContainer.transform.localPosition = new Vector3(BonusContainer.transform.localPosition.x, 0, BonusContainer.transform.localPosition.z);
		// show/hide none text
		this.NoEntriesText.gameObject.SetActive(displayedCount == 0);
		// update drop bonus if available
		if (this._totalDropBonus != null) {
			this.ItemDropBonus.Init(this._totalDropBonus);
			this.ItemDropBonus.gameObject.SetActive (true);
		}
	}

}
