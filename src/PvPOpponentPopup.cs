/*
 * Shows the current PvP opponent with name, rank icons, rewards, refresh cost and leader island,
 * and lets the player fight or pay to refresh. Fighting with zero stamina opens a recharge popup
 * and sets _startClicked; when this popup is shown again with stamina available, OnShow resumes
 * the fight automatically. A successful refresh swaps the opponent and plays a slide-out and
 * slide-in coroutine that redraws halfway through. The view is also redrawn when the
 * "HUNTING_RIVALS_UPDATED" message arrives, through a listener added in Awake and removed in
 * OnDestroy.
 */
using System.Collections;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class PvPOpponentPopup : Popup {

	public TextMeshPro OpponentNameText;
	public PVPTierBar OppRankIcons;

	public TextMeshPro CoinRewardText;
	public TextMeshPro BattlePointsRewardText;

	public TextMeshPro[] RefreshCostTexts;

	public tk2dSprite TokenRewardSprite;

	public LeaderIsland OppIsland;

	public GameObject LeaderInfoPopupPrefab;
	
	private LeaderInfoPopup _InfoPopup;
	public LeaderInfoPopup InfoPopup {
		get {
			if (_InfoPopup == null) {
				_InfoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab);
				_InfoPopup.DontDestroyOnHide = true;
			}
			return _InfoPopup;
		}
		private set {
			_InfoPopup = value;
		}
	}

	private System.Action _OnFight;
	private System.Action _OnRefresh;

	private ServiceOpponentData Opponent;

	private bool _startClicked;

	private void Awake() {
		Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
	}

	private void OnDestroy() {
		Messenger.RemoveListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
	}

	public PvPOpponentPopup Init()
	{
		base.Init();

		// The backdrop colour is cleared after base.Init, which sets the default dark one.
		Background = Color.clear;
		_startClicked = false;

		Opponent = Managers.Arena.PVPOpponent;
		OnOpponentUpdate();

		return this;
	}

	public override void OnShow()
	{
		base.OnShow();

		// This resumes a fight that was deferred for stamina. The object is deactivated and
		// OnFight is called again, and because _startClicked is still true it takes the battle
		// branch. Without stamina, the flag is cleared so the next press asks to recharge again.
		if (_startClicked && Managers.Player.Stamina > 0) {
			gameObject.SetActive (false);
			OnFight ();
		} else
			_startClicked = false;
	}

	public void setOnFight(System.Action callback) { _OnFight = callback; }

	public void OnFight()
	{
		// Only the first press with zero stamina opens the recharge popup. Otherwise touch is
		// disabled while the battle request is pending, and it stays off on success when a fight
		// callback exists, because that callback moves on to the battle.
		if (!_startClicked && Managers.Player.Stamina == 0) {
			_startClicked = true;
			Managers.Popup.Load<RechargePopup>().Init (true).Show ();
		} else {
			IsTouchEnabled = false;
			Managers.Arena.StartArenaBattle ((StartArenaBattleResponse res) => {
				if (res.Response.Result) {
					if (_OnFight != null) _OnFight ();
					else
						IsTouchEnabled = true;
				} else
					IsTouchEnabled = true;
			});
		}
	}

	public void setOnRefresh(System.Action callback) { _OnRefresh = callback; }

	public void OnRefresh()
	{
		IsTouchEnabled = false;

		// A balance equal to the cost is enough; only a strictly lower balance shows the message.
		if (Managers.Player.SoftCurrency < Opponent.RefreshCost) {
			Managers.Popup.Message (LocalizationUtil.getLocalizedString ("Messages/Not Enough Coins Refresh Message", string.Empty));
		} else {
			Managers.Audio.PlaySound ("PvP/lanvimex_refresh_opponent");
			IsTouchEnabled = false;
			Managers.Arena.RefreshArenaOpponent ((RefreshArenaOpponentResponse res) => {
				IsTouchEnabled = true;
				if (res.Response.Result) {
					Opponent = res.Opponent;
					// The animation redraws from the new Opponent, so Opponent must be assigned
					// before the coroutine starts.
					StartCoroutine (AnimateOpponentUpdate ());
					if (_OnRefresh != null)
						_OnRefresh ();
				}
			});
		}
	}

	/// <summary>
	/// Relative tweens move the island -1 then +7 on x, and the view is redrawn off-screen; it then
	/// moves -7 and +1, for a net offset of 0. The 0.5 s wait covers the 0.25 s exit plus a pause,
	/// and touch stays disabled throughout.
	/// </summary>
	private IEnumerator AnimateOpponentUpdate()
	{
		IsTouchEnabled = false;
		Go.addTween (new GoTween (OppIsland.transform, 0.1f, new GoTweenConfig ().position (new Vector3 (-1f, 0f, 0f), true).setEaseType (GoEaseType.QuadOut)));
		yield return new WaitForSeconds (0.1f);
		Go.addTween (new GoTween (OppIsland.transform, 0.25f, new GoTweenConfig ().position (new Vector3 (7f, 0f, 0f), true).setEaseType (GoEaseType.QuadIn)));
		yield return new WaitForSeconds (0.5f);
		OnOpponentUpdate ();
		Go.addTween (new GoTween (OppIsland.transform, 0.25f, new GoTweenConfig ().position (new Vector3 (-7f, 0f, 0f), true).setEaseType (GoEaseType.QuadIn)));
		yield return new WaitForSeconds (0.25f);
		Go.addTween (new GoTween (OppIsland.transform, 0.1f, new GoTweenConfig ().position (new Vector3 (1f, 0f, 0f), true).setEaseType (GoEaseType.QuadOut)));
		yield return new WaitForSeconds (0.1f);
		IsTouchEnabled = true;
	}

	private void OnOpponentUpdate()
	{
		string name = Opponent.Name;
		// Names longer than 9 characters are cut to 8 plus "..."; a 10-character name becomes 11
		// characters, and a 9-character name is kept as it is.
		if (name.Length > 9) {
			name = Opponent.Name.Substring(0, 8) + "...";
		}

		OpponentNameText.text = name;
		OppIsland.Init(Managers.Card.GetCardByID(Opponent.Commander.CardID), Opponent.Commander.Level);
		OppIsland.SetOnClick(()=>ShowOppLeaderInfoPopup());

		CoinRewardText.text = "+"+Opponent.GoldReward;
		BattlePointsRewardText.text = "+"+Opponent.PointsReward;

		foreach (TextMeshPro text in RefreshCostTexts)
		{
			text.text = Opponent.RefreshCost.ToString();
		}
		
		// The token sprite is set only for a positive reward ID; otherwise it keeps its earlier
		// image.
		if (Opponent.LeaderTokenIDReward > 0) {
			Card tokenCard = Managers.Card.GetCardByID(Opponent.LeaderTokenIDReward);
			ScreenUtil.SetSprite(TokenRewardSprite, tokenCard.LeaderPictureToken, tokenCard.BundleID, "LeadersBosses");
		}

		// Rank data is looked up for at least level 1, but the icons receive the raw level; for
		// example, level 0 uses rank 1's data and shows level 0.
		ServicePVPLevelData rank = Managers.Arena.GetRankData(Mathf.Max(Opponent.Level, 1));
		OppRankIcons.initialize(rank, Opponent.Level);
	}

	public void ShowOppLeaderInfoPopup() {
		// The level is hidden for the opponent's leader, unlike the leaderboard's milestone view.
		InfoPopup.ShowLevel = false;
		InfoPopup.Init(new ServiceCardData(OppIsland.model, OppIsland.level), OppIsland).Show();
	}
}
