/*
 * Drives the guild siege views from Managers.GuildSiege and GameTime.seconds. A home button and
 * the match display each run a coroutine that redraws countdowns once per second, picking the
 * target time and label from the siege phase and whether the player's guild takes part. The island
 * views set sprites, a health bar and Animator flags from location data. The entry view fills one
 * player row, and the select view keeps its selection in an optional child object.
 * GuildSiegeMatchDisplay.initialize stores the siege data and end time that its timer loop later
 * reads.
 */
using LanviMex.Data;
using LanviMex.Utils;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Countdown badge that, every second, shows or hides its timer frame depending on whether a siege
/// event exists.
/// </summary>
public class GuildSiegeButton : MonoBehaviour
{
	public GameObject TimerFrame;
	public TextMeshPro TimerText;

	/// <summary>
	/// The loop starts on each enable. Unity stops a component's coroutines when its GameObject is
	/// deactivated, so reactivation starts a fresh loop.
	/// </summary>
	void OnEnable()
	{
		StartCoroutine(SiegeTimer());
	}

	IEnumerator SiegeTimer()
	{
		while (true)
		{
			var siege = Managers.GuildSiege.SiegeEvent;
			if (siege == null)
			{
				TimerFrame.gameObject.SetActive(false);
			}
			else
			{
				TimerFrame.gameObject.SetActive(true);

				// OptIn counts down to OptInEndTime. Matchmaking and Prep count to PrepEndTime for
				// participating guilds and to ClaimEndTime otherwise. Every other phase counts to
				// EndTime with no label when participating, and otherwise to ClaimEndTime with the
				// next-siege label.
				switch (Managers.GuildSiege.GetSiegePhase())
				{
					case TSiegePhase.OptIn:
						ScreenUtil.ShowCountdown(TimerText, siege.OptInEndTime - DorvaDex.AbstractManagers.GameTime.seconds, string.Empty, LocalizationUtil.LocalizeUI("Join:"));
						break;
					case TSiegePhase.Matchmaking:
					case TSiegePhase.Prep:
						// A null status is treated the same as not participating.
						if (Managers.GuildSiege.SiegeStatus != null && Managers.GuildSiege.SiegeStatus.IsParticipating)
						{
							ScreenUtil.ShowCountdown(TimerText, siege.PrepEndTime - DorvaDex.AbstractManagers.GameTime.seconds, string.Empty, LocalizationUtil.LocalizeUI("Battle in:"));
						}
						else
						{
							ScreenUtil.ShowCountdown(TimerText, siege.ClaimEndTime - DorvaDex.AbstractManagers.GameTime.seconds, string.Empty, LocalizationUtil.LocalizeUI("Next Siege In:"));
						}
						break;
					default:
						string txt = string.Empty;
						long time;
						if (Managers.GuildSiege.SiegeStatus != null && Managers.GuildSiege.SiegeStatus.IsParticipating)
						{
							time = siege.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;
						}
						else
						{
							time = siege.ClaimEndTime - DorvaDex.AbstractManagers.GameTime.seconds;
							txt = "Next Siege In:";
						}
						ScreenUtil.ShowCountdown(TimerText, time, LocalizationUtil.LocalizeUI("Ended"), txt, false, true);
						break;
				}
			}
			// The display is redrawn once a second, which is the countdown's resolution.
			yield return new WaitForSeconds(1.0f);
		}
	}
}

/// <summary>
/// Map tile for one siege location. The Animator bools it sets drive its here, victory and defeat
/// states.
/// </summary>
public class GuildSiegeIsland : MonoBehaviour
{
	public tk2dSprite IslandSprite;
	public tk2dSprite BGESprite;
	public tk2dUIProgressBar Progress;
	public GameObject BonusPoints;
	public TextMeshPro BonusPointsText;

	public ServiceSiegeLocationData LocationData { get; private set; }
	public bool IsOpponent { get; private set; }

	void Start()
	{
	}

	public void SetHere()
	{
		GetComponent<Animator>().SetBool("youAreHere", true);
	}

	/// <summary>
	/// Victory and defeat each clear the other's flag, so these calls never leave both set.
	/// </summary>
	public void SetVictory()
	{
		GetComponent<Animator>().SetBool("defeat", false);
		GetComponent<Animator>().SetBool("victory", true);
	}

	public void SetDefeat()
	{
		GetComponent<Animator>().SetBool("victory", false);
		GetComponent<Animator>().SetBool("defeat", true);
	}

	public void Init(ServiceSiegeLocationData data, bool isOpponent, bool isPrep)
	{
		LocationData = data;
		IsOpponent = isOpponent;

		IslandSprite.SetSprite(data.Island.Terrain);
		BonusPoints.gameObject.SetActive(false);

		var bge = Managers.Combat.GetBattlegroundEffect(data.Island.BattlegroundID);
		if (bge != null)
		{
			BGESprite.gameObject.SetActive(true);
			BGESprite.SetSprite(bge.Icon);
		}
		else
		{
			BGESprite.gameObject.SetActive(false);
		}

		Progress.MaxValue = data.MaxHealth;
		Progress.Value = data.Health;

		// A destroyed island plays defeat except during prep. Opponent islands also show their
		// bonus points as "+" and the number, so 50 shows as +50.
		if (data.Health == 0 && !isPrep)
		{
			if (isOpponent == true)
			{
				BonusPoints.gameObject.SetActive(true);
				BonusPointsText.SetText("+" + data.BonusPoints);
				SetDefeat();
			}
			else
			{
				SetDefeat();
			}
		}

		// Marks an own-side island as the player's position when the player is among its
		// defenders; opponent islands are never marked. Init only sets these flags and never
		// clears them.
		if (!isOpponent)
		{
			foreach (var m in data.Defenders)
			{
				if (m.UserID == Managers.Player.UserID)
				{
					SetHere();
				}
			}
		}
	}
}

/// <summary>
/// Row showing one player's name and commander portrait in a siege listing, with the frame and name
/// colours marking opponent and local player.
/// </summary>
public class GuildSiegeIslandEntryView : MonoBehaviour
{
	public tk2dSlicedSprite Frame;
	public TextMeshPro PlayerNameText;
	public TextMeshPro WinText;
	public TextMeshPro LossText;
	public LeaderCardSmall LeaderPortrait;

	public ServiceRankLeaderboardData Rank { get; set; }
	private bool _isPlayer;
	/// <summary>
	/// Setting IsPlayer colours the name yellow for the local player and white otherwise.
	/// </summary>
	public bool IsPlayer
	{
		get
		{
			return _isPlayer;
		}
		set
		{
			_isPlayer = value;
			if (_isPlayer)
			{
				PlayerNameText.color = Color.yellow;
			}
			else
			{
				PlayerNameText.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Opponent rows get the red frame and all others the blue one. The portrait is shown only when
	/// the commander has a non-zero CardID, and is otherwise left as it was. _isPlayer is reset
	/// through the field, so the name colour from an earlier IsPlayer assignment stays.
	/// </summary>
	public void initialize(ServiceRankLeaderboardData data, ServiceEventData eventData = null, bool forOpponent = false)
	{
		if (Frame != null)
		{
			Frame.SetSprite(forOpponent ? "btn_red" : "btn_blue");
		}

		PlayerNameText.text = data.Name;
		WinText.color = Color.yellow;
		LossText.color = Color.yellow;
		if (data.Commander != null && data.Commander.CardID != 0 && this.LeaderPortrait != null)
		{
			LeaderPortrait.Init(data.Commander.BaseCard);
			LeaderPortrait.gameObject.SetActive(true);
		}

		this.Rank = data;
		_isPlayer = false;
	}

	/// <summary>
	/// Fills the row for the local player from the current deck's commander and sets IsPlayer,
	/// which turns the name yellow.
	/// </summary>
	public void initializeForPlayer(ServiceEventData eventData = null)
	{
		WinText.color = Color.yellow;
		LossText.color = Color.yellow;
		PlayerNameText.text = Managers.Player.PlayerName;
		Card commander = Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID);
		if (this.LeaderPortrait != null)
		{
			LeaderPortrait.Init(commander);
		}
		IsPlayer = true;
	}

	/// <summary>
	/// Fills the row from member data when given; null leaves the row untouched. Only the local
	/// player's row is recoloured yellow, and other rows keep their current colour.
	/// </summary>
	public void initializeForPlayer(ServiceGuildMemberData eventData = null)
	{
		if (eventData != null)
		{
			PlayerNameText.text = eventData.Name;
			if (eventData.UserID == Managers.Player.UserID)
			{
				PlayerNameText.color = Color.yellow;
			}
			Card commander = Managers.Card.GetCardByID(eventData.CommanderID);
			if (this.LeaderPortrait != null)
			{
				LeaderPortrait.Init(commander);
			}
		}
	}
}

/// <summary>
/// Choice tile for one island type during siege setup.
/// </summary>
public class GuildSiegeIslandSelectView : MonoBehaviour
{
	public GameObject Selected;
	public tk2dSprite IslandSprite;
	public tk2dSprite BGESprite;
	public TextMeshPro BGEText;

	public ServiceSiegeLocationIslandData Data { get; private set; }

	/// <summary>
	/// The selection lives in the Selected object's active state. Without that object the tile
	/// reads as unselected and setting has no effect.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return Selected != null ? Selected.activeSelf : false;
		}
		set
		{
			if (Selected != null)
			{
				Selected.SetActive(value);
			}
		}
	}

	/// <summary>
	/// Clears the selection on each Init. The battleground icon and description are set only when
	/// both the widget and an effect exist, and otherwise keep their previous content.
	/// </summary>
	public void Init(ServiceSiegeLocationIslandData data)
	{
		Data = data;

		IsSelected = false;

		IslandSprite.SetSprite(data.Terrain);
		var bge = Managers.Combat.GetBattlegroundEffect(Data.BattlegroundID);
		if (BGESprite != null && bge != null)
		{
			BGESprite.SetSprite(bge.Icon);
		}
		if (BGEText != null && bge != null)
		{
			BGEText.SetText(bge.Description);
		}
	}
}

/// <summary>
/// Siege summary panel that shows either a message with a countdown or a head-to-head score, and
/// keeps its timers ticking toward the end time chosen in initialize.
/// </summary>
public class GuildSiegeMatchDisplay : MonoBehaviour
{
	public GameObject MessageContents;
	public GameObject MatchContents;

	public TMPro.TMP_Text MessageText;
	public TMPro.TMP_Text MessageText2;
	public TMPro.TMP_Text PlayerGuildNameText;
	public TMPro.TMP_Text PlayerGuildRankText;
	public Counter PlayerGuildPoints;
	public tk2dSprite PlayerGuildBadgeIcon;
	public tk2dUIProgressBar PlayerGuildBar;

	public TMPro.TMP_Text OpponentGuildNameText;
	public TMPro.TMP_Text OpponentGuildRankText;
	public Counter OpponentGuildPoints;
	public tk2dSprite OpponentGuildBadgeIcon;
	public tk2dUIProgressBar OpponentGuildBar;

	public Transform StatusBar;
	public TextMeshPro[] TimerTexts;
	public GameObject Divider;

	ServiceSiegeStatusData _siegeData;
	ServiceEventData _eventData;
	TSiegePhase _eventPhase;
	/// <summary>
	/// Target moment for the countdown, in GameTime seconds; it stays 0 until initialize sets it.
	/// </summary>
	long _timerEndTime = 0;

	void OnEnable()
	{
		StartCoroutine(TimerRoutine());
	}

	public void initialize(ServiceEventData eventData, ServiceSiegeStatusData data, int playerPointsChange, int opponentPointsChange)
	{
		_siegeData = data;
		_eventData = eventData;

		// Set Player Guild stuff
		PlayerGuildNameText.text = Managers.Guild.Guild.Name;
		int rank = 0;
		if (_siegeData != null)
		{
			// An EndRank of 0 means there is no final rank yet, so the current PlayerGuildRank is
			// used instead. A result of 0 prints N/A, and anything else prints # followed by the
			// rank.
			rank = _siegeData.EndRank == 0 ? _siegeData.PlayerGuildRank : _siegeData.EndRank;
		}
		PlayerGuildRankText.text = rank == 0 ? LocalizationUtil.LocalizeUI("N/A") : "#" + rank;
		PlayerGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);

		// Both content groups start hidden and one is turned on below, except in a phase the
		// switch does not handle, which leaves both hidden.
		MessageContents.SetActive(false);
		MatchContents.SetActive(false);
		Divider.transform.localPosition = Vector3.zero;
		this.MessageText2.gameObject.SetActive(false);

		if (_siegeData == null)
		{
			MessageContents.SetActive(true);
			MessageText.SetText(LocalizationUtil.LocalizeUI("No active siege"));
			_timerEndTime = 0;
		}
		else
		{
			_eventPhase = Managers.GuildSiege.GetSiegePhase(_eventData);
			_timerEndTime = Managers.GuildSiege.GetSiegePhaseEndTime(_eventData);
			// Outside opt-in, a guild that is not participating sees only the wait for the next
			// siege, counted to ClaimEndTime.
			if (_eventPhase != TSiegePhase.OptIn && !_siegeData.IsParticipating)
			{
				MessageContents.SetActive(true);
				MessageText.SetText(LocalizationUtil.LocalizeUI("Next Siege starts in:"));
				_timerEndTime = _eventData.ClaimEndTime;
			}
			else
			{
				switch (_eventPhase)
				{
					case TSiegePhase.OptIn:
						MessageContents.SetActive(true);
						this.MessageText2.gameObject.SetActive(true);
						// A participating guild counts down to the end of matchmaking; one that
						// has not joined keeps the phase end time from GetSiegePhaseEndTime.
						if (_siegeData.IsParticipating)
						{
							MessageText.SetText(LocalizationUtil.LocalizeMessage("Siege Starts in:"));
							MessageText2.SetText(LocalizationUtil.LocalizeMessage("Prepare for the Siege! When this timer is up, guilds have 24 hours to battle their rival.", "Guild Siege Wait Message"));
							_timerEndTime = _eventData.MatchmakingEndTime;
						}
						else
						{
							MessageText.SetText(LocalizationUtil.LocalizeMessage("Join the Siege!"));
							MessageText2.SetText(LocalizationUtil.LocalizeMessage("Guilds must join the Siege during this phase to participate.", "Guild Siege Opt Message"));
						}
						break;
					case TSiegePhase.Matchmaking:
					case TSiegePhase.Prep:
						MessageContents.SetActive(true);
						MessageText.SetText(LocalizationUtil.LocalizeMessage("Siege Starts in:"));
						_timerEndTime = _eventData.PrepEndTime;
						break;
					case TSiegePhase.Battle:
					case TSiegePhase.Scoring:
					case TSiegePhase.Ended:
						MatchContents.SetActive(true);
						// The change values passed in are subtracted, so the counters start at the
						// points from before those changes.
						int pPoints = _siegeData.Points - playerPointsChange;
						int oPoints = _siegeData.OpponentPoints - opponentPointsChange;
						OpponentGuildNameText.text = _siegeData.OpponentGuildName;
						rank = _siegeData.OpponentEndRank == 0 ? _siegeData.OpponentGuildRank : _siegeData.OpponentEndRank;
						OpponentGuildRankText.text = rank == 0 ? LocalizationUtil.LocalizeUI("N/A") : "#" + rank;
						OpponentGuildBadgeIcon.gameObject.SetActive(true);
						OpponentGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(_siegeData.OpponentGuildIcon).Name);
						PlayerGuildPoints.gameObject.SetActive(true);
						PlayerGuildPoints.count = pPoints;
						OpponentGuildPoints.gameObject.SetActive(true);
						OpponentGuildPoints.count = oPoints;
						// Both bars share one maximum, and each side gets 100 added, so neither
						// bar is empty at 0 to 0 (each stands at 100 of 200). With 300 against
						// 100, the maximum is 600 and the bars stand at 400 and 200.
						PlayerGuildBar.MaxValue = pPoints + oPoints + 200;
						OpponentGuildBar.MaxValue = pPoints + oPoints + 200;
						PlayerGuildBar.Value = pPoints + 100;
						OpponentGuildBar.Value = oPoints + 100;
						break;
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// After an initialize with no siege, _timerEndTime is 0 and _eventPhase keeps its earlier
	/// value, since only the siege branch assigns it.
	/// </summary>
	IEnumerator TimerRoutine()
	{
		while (true)
		{
			var timeLeft = _timerEndTime - DorvaDex.AbstractManagers.GameTime.seconds;
			System.Array.ForEach(TimerTexts, x => {
				// In the scoring and ended phases, a participating guild's timers carry the
				// new-siege label; every other case shows the bare countdown.
				if (_eventPhase == TSiegePhase.Ended || _eventPhase == TSiegePhase.Scoring)
				{
					if (_siegeData != null && _siegeData.IsParticipating)
					{
						ScreenUtil.ShowCountdown(x, timeLeft, string.Empty, LocalizationUtil.LocalizeUI("New Siege Starts In:"));
					}
					else
					{
						ScreenUtil.ShowCountdown(x, timeLeft, string.Empty, string.Empty);
					}
				}
				else
				{
					ScreenUtil.ShowCountdown(x, timeLeft, string.Empty, string.Empty);
				}
			});
			yield return new WaitForSeconds(1.0f);
		}
	}
}
