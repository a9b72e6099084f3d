using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex;

/// <summary>
/// Screen controller for the guild rumble. It keeps the display in step with the server's battle
/// status and animates the changes between updates. Touch input stays disabled while a status
/// request or an update animation runs.
/// </summary>
public class GuildWarSceneController : MonoBehaviour
{
	public const int RUMBLE_TUTORIAL_1_ID = 750;
	public const int RUMBLE_TUTORIAL_2_ID = 751;
	
	public Transform	Background;
	public Transform    BottomCenterUI;
	public Transform    TopLeftUI;
	public Transform    TopCenterUI;
	public Transform	TopRightUI;

	public Animator LeftCliffAnimator;
	public Animator RightCliffAnimator;
	public tk2dSpriteAnimator LeftExplosion;
	public tk2dSpriteAnimator RightExplosion;
	public Transform[] ProjectileSlots;
	public GameObject[] Projectiles;
	public Fader SkyRedTintFader;

	public GuildWarMatchDisplay CurrentMatchDisplay;

	public GameObject FightButton;
	public GameObject WaitingText;
	public AssetPrefab[] EnergyIcons;
	public GuildWarEnergyBar EnergyBar;

	public GameObject PlayerRankingsTab;
	public GameObject OpponentRankingsTab;

	public GuildChatButton			guildChatButton;

	public GameObject GuildWarMatchResultPopupPrefab;
	public GameObject GuildWarMatchRankingsPopupPrefab;
	public GameObject GuildWarHistoryPopupPrefab;
	public GameObject GuildWarInfoPopupPrefab;
	public GameObject GuildWarRewardsPopupPrefab;

	private GuildWarMatchRankingsPopup _rankingsPopup;
	private EventInfoPopup _infoPopup;
	private EventRewardTiersPopup _rewardsPopup;

	private bool _displayInitialized;
	private GameObject _currentButtonOnScreen;
	private bool _isAnimating;
	private Coroutine _explosionCoroutine;

	private List<ParticleSystem> _particleSystems;

	private bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	#region Initialization and RegisterEvents

	void Awake()
	{
		_displayInitialized = false;
		_currentButtonOnScreen = null;
		_isAnimating = false;

		_particleSystems = new List<ParticleSystem>();
		
		Messenger.AddListener(GameEvent.SCREEN_TRANSITION_IN, ScreenTransitionIn);
		Messenger.AddListener(GameEvent.SCREEN_TRANSITION_OUT, ScreenTransitionOut);
		Messenger.AddListener(GameEvent.SCREEN_LOADED, OnScreenLoaded);
		Messenger.AddListener(GameEvent.UPDATE_GUILD_WAR_STATUS, OnUpdateGuildWarStatus);
		Messenger.AddListener(GameEvent.TUTORIAL_DEACTIVATED, EndTutorial);
		Messenger.AddListener(GameEvent.BACK_BUTTON_PRESSED, GoBack);
	}

	void Start()
	{
		guildChatButton.SetOnAction(ShowGuildChatPopup);

		// Initially hide all of the UI so there aren't any awkward UI transition animation
		EnergyBar.gameObject.SetActive(false);
		// These offsets undo the tweens that bring the UI in. The buttons go down 5 here, then
		// slide up 5.5 and back 0.5, a net +5. The top center UI goes up 2 here, then comes down
		// 2.5 and back up 0.5, a net -2.
		FightButton.transform.localPosition -= new Vector3(0, 5, 0);
		WaitingText.transform.localPosition -= new Vector3(0, 5, 0);
		TopCenterUI.localPosition += new Vector3(0, 2, 0);
		// The rankings tabs start at the same x positions that the not-in-progress branch of
		// AnimateGuildWarUpdate tweens them to.
		PlayerRankingsTab.transform.localPosition = new Vector3(-0.5f, PlayerRankingsTab.transform.localPosition.y, PlayerRankingsTab.transform.localPosition.z);
		OpponentRankingsTab.transform.localPosition = new Vector3(0.5f, OpponentRankingsTab.transform.localPosition.y, OpponentRankingsTab.transform.localPosition.z);

		Background.localScale = Vector3.one * 0.8f; // background should be zoomed in initially so that it can zoom back out to normal in TransitionInAnimation
		SkyRedTintFader.alpha = 0; // sky should be brownish-red when scene starts

		// make copy of projectiles list so random projectiles can be removed from it
		List<GameObject> projectiles = new List<GameObject>(Projectiles);

		// deactivate all of the projectiles (some will be re-activated)
		foreach (GameObject projectile in projectiles)
		{
			projectile.SetActive(false);
		}

		// go through the projectile parent list, and activate a random projectile for each slot
		foreach (Transform projectileSlot in ProjectileSlots)
		{
			// The int overload of Random.Range excludes the upper bound. The chosen projectile is
			// then removed so that no two slots share one. This needs at least as many projectiles
			// as slots.
			int randIndex = UnityEngine.Random.Range(0, projectiles.Count);
			GameObject projectile = projectiles[randIndex];
			
			projectiles.Remove(projectile);

			projectile.transform.SetParent(projectileSlot);
			projectile.transform.localPosition = Vector3.zero;
			projectile.transform.localEulerAngles = Vector3.zero;

			projectile.SetActive(true);

			_particleSystems.Add(projectile.GetComponent<ParticleSystem>());
		}
		
		//mark that the last war (if any) happened
		if(Managers.GuildWar.CurrentGuildWar != null)
		{
			Managers.GuildWar.MarkGuildWarAsSeen(Managers.GuildWar.CurrentGuildWar.EventID);
		}
	}

	void OnDestroy()
	{
		// These calls mirror the listeners added in Awake. Each handler must be removed here or it
		// stays registered after the screen is destroyed.
		Messenger.RemoveListener(GameEvent.SCREEN_TRANSITION_IN, ScreenTransitionIn);
		Messenger.RemoveListener(GameEvent.SCREEN_TRANSITION_OUT, ScreenTransitionOut);
		Messenger.RemoveListener(GameEvent.SCREEN_LOADED, OnScreenLoaded);
		Messenger.RemoveListener(GameEvent.UPDATE_GUILD_WAR_STATUS, OnUpdateGuildWarStatus);
		Messenger.RemoveListener(GameEvent.TUTORIAL_DEACTIVATED, EndTutorial);
		Messenger.RemoveListener(GameEvent.BACK_BUTTON_PRESSED, GoBack);
	}
	
	#endregion

	#region Loading, Animating, and Updating
	void OnScreenLoaded()
	{
		// Turn off automatic achievement display so StartRoutine can show achievements itself,
		// before the war display updates.
		Managers.Achievement.AutoShowCompleted = false;
		StartCoroutine(StartRoutine());
	}

	void EndTutorial()
	{
		if (Managers.GuildWar.CurrentGuildWar == null)
		{
			return;
		}

		// A match counts as in progress only while the event has not ended and the match start
		// time has passed.
		bool eventInProgress = Managers.GuildWar.CurrentGuildWar.EndTime > AbstractManagers.GameTime.seconds;
		bool matchInProgress = eventInProgress && Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < AbstractManagers.GameTime.seconds;

		// The first tutorial is auto-completed so that only the in-progress tutorial is triggered.
		if (matchInProgress && Managers.Tutorial.IsTutorialComplete(RUMBLE_TUTORIAL_2_ID) == false)
		{
			Managers.Tutorial.AutoCompleteTutorial(RUMBLE_TUTORIAL_1_ID);
			Managers.Tutorial.EventTriggered("guildWarMatchInProgress");
		}
	}

	IEnumerator StartRoutine()
	{
		// Touch is turned back on near the end of this routine, after AnimateGuildWarUpdate has
		// finished.
		touchEnabled = false; // no given touch receivers are added until the UpdateGuildWars coroutine is done, so touch should be disabled for this process

		yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock()); // leader unlocks can be gained in doomsday

		// Get the latest match details so start and end times are correct
		bool wait = true;
		GetGuildWarStatusResponse guildWarStatusResponse = null;

		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."));

		Managers.GuildWar.GetGuildWarStatus((GetGuildWarStatusResponse response) =>
												{
													loading.Hide();
													if (response.Response.Result)
													{
														guildWarStatusResponse = response;
													}
													
													wait = false;
													return;
												});

		// Poll each frame until the callback runs. On a failed result, guildWarStatusResponse
		// stays null and is passed on as null.
		while (wait)
		{
			yield return null;
		}

		// Achievements should be shown before the Guild Wars is updated and so the counts look correct
		if (Managers.Tutorial.IsActive == false)
		{
			yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
			yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(ServiceEventData.EventType.GuildWar));
		}
		
		yield return StartCoroutine(AnimateGuildWarUpdate(guildWarStatusResponse));

		touchEnabled = true;

		Messenger.Broadcast(GameEvent.SCENE_READY);
	}

	void ScreenTransitionIn()
	{
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
	}

	void ScreenTransitionOut()
	{
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
	}

	IEnumerator TransitionInAnimation()
	{
		// zoom out background
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
												.scale(Vector3.one)
												.setEaseType(GoEaseType.QuadInOut)));
		// Matches the 0.6 s tween that scales the background from 0.8, set in Start, to 1.
		yield return new WaitForSeconds(0.6f);
	}

	IEnumerator TransitionOutAnimation()
	{
		// zoom in background
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
												.scale(Vector3.one * 0.8f)
												.setEaseType(GoEaseType.QuadInOut)));

		// hide top center UI (team's kill count and maybe countdown timer)
		Go.addTween(new GoTween(TopCenterUI, 0.25f, new GoTweenConfig()
														.localPosition(new Vector3(0, 2.5f, 0), true)
														.setEaseType(GoEaseType.QuadIn)));

		// Waits for the longer of the two tweens, the 0.6 s background zoom.
		yield return new WaitForSeconds(0.6f);
	}

	IEnumerator ShowExplosion(float delay = 0)
	{
		// A delay of 0 means "pick one". Each explosion waits a random 3 to 5 seconds.
		if (delay == 0)
		{
			delay = UnityEngine.Random.Range(3f, 5f);
		}

		yield return new WaitForSeconds(delay);
		
		bool eventInProgress = Managers.GuildWar.CurrentGuildWar.EndTime > AbstractManagers.GameTime.seconds;
		bool matchInProgress = eventInProgress && Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < AbstractManagers.GameTime.seconds;

		// start explosion on a random side of the battlefield
		if (_isAnimating == false && matchInProgress)
		{
			if (UnityEngine.Random.Range(0, 2) == 0)
			{
				Managers.Audio.PlaySound("GuildWar/SFX_explosion1");
				LeftExplosion.Play();
				LeftCliffAnimator.Play("shake");
			}
			else
			{
				Managers.Audio.PlaySound("GuildWar/SFX_explosion2");
				RightExplosion.Play();
				RightCliffAnimator.Play("shake");
			}
		}

		yield return new WaitForSeconds(1f);

		// recursively start the next explosion with a new random delay
		_explosionCoroutine = StartCoroutine(ShowExplosion(UnityEngine.Random.Range(3f, 5f)));
	}

	void OnUpdateGuildWarStatus()
	{
		//if the rankings popup is active, update once it hides
		if(_rankingsPopup != null && _rankingsPopup.IsVisible)
		{
			// Defer the update. Re-broadcasting when the popup hides runs this handler again once
			// the screen is unobstructed.
			_rankingsPopup.setOnHide((a) => { Messenger.Broadcast(GameEvent.UPDATE_GUILD_WAR_STATUS); } );
			return;
		}

		if(_infoPopup != null && _infoPopup.IsVisible)
		{
			_infoPopup.setOnHide((a) => { Messenger.Broadcast(GameEvent.UPDATE_GUILD_WAR_STATUS); } );
			return;
		}
		//have to exclude the rewards popup inside the info popup as they do not fire the same hide event
		if(_infoPopup != null && _infoPopup.RewardsPopup != null && _infoPopup.RewardsPopup.IsVisible)
		{
			// Unlike the cases above, no update is queued here. This status change is dropped and
			// waits for the next broadcast.
			return; //do nothing while that rewards popup is open
		}

		if(_rewardsPopup != null && _rewardsPopup.IsVisible)
		{
			_rewardsPopup.setOnHide((a) => { Messenger.Broadcast(GameEvent.UPDATE_GUILD_WAR_STATUS); } );
			return;
		}

		touchEnabled = false;

		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Updating..."));

		Managers.GuildWar.GetGuildWarStatus((GetGuildWarStatusResponse response) =>
											{	
												loading.Hide();
												StartCoroutine(AnimateGuildWarUpdate(response));
												return;
											});
	}

	IEnumerator AnimateGuildWarUpdate(GetGuildWarStatusResponse response)
	{
		// While this is true, ShowExplosion skips its effects.
		_isAnimating = true;

		// stop the explosions while the update runs
		if (_explosionCoroutine != null)
		{
			StopCoroutine(_explosionCoroutine);
			_explosionCoroutine = null;
		}

		// Update the guild rumble display with values from before the match and values from after the match
		ServiceEventData currentEvent = Managers.GuildWar.CurrentGuildWar;
		ServiceGuildWarData data = currentEvent.GuildWarData;

		// Without war data there is nothing to draw, so the server's message, if there was a reply,
		// is shown instead.
		if (data == null)
		{
			if (response != null)
			{
				Managers.Popup.Message(response.Response.ResultMessage);
			}
			touchEnabled = true;
			_isAnimating = false;
			yield break;
		}

		// Determine the match state
		bool eventInProgress = Managers.GuildWar.CurrentGuildWar.EndTime > AbstractManagers.GameTime.seconds;
		bool newMatchStarted = eventInProgress && Managers.GuildWar.LastMatchID != data.CurrentMatch.MatchID;
		bool matchInProgress = eventInProgress && data.MatchStartTime < AbstractManagers.GameTime.seconds;

		// Kills gained since the last saved update, so only the new kills are animated. For
		// example, 12 kills now with 9 saved gives 3. A new match starts from 0 because the saved
		// totals belong to the previous match.
		int lastPlayerPoints = newMatchStarted ? 0 : data.CurrentMatch.PlayerGuildKills - Managers.GuildWar.LastPlayerGuildPoints; // need to get difference from previous update and turn them into POSITIVE integers
		int lastOpponentPoints = newMatchStarted ? 0 : data.CurrentMatch.OpponentGuildKills - Managers.GuildWar.LastOpponentGuildPoints;

		// only want to create or update the display once
		if (_displayInitialized == false)
		{
			// The energy bar is built only on the first update. Later updates animate toward the
			// new energy value.
			EnergyBar.initialize(data);

			foreach (AssetPrefab energyIcon in EnergyIcons)
			{
				if (data.EnergyAsset != null)
				{
					// The callback is empty, so the loaded icon needs no further handling here.
					energyIcon.SetCallback((GameObject go) => { });
					energyIcon.LoadAsset(data.EnergyAsset);
				}
			}

			EnergyBar.Value = data.Energy;
		}
		else
		{
			StartCoroutine(EnergyBar.AnimateUpdate(data.Energy));
		}

		
		
		// Show validation popups and cutscenes as needed
		bool showTuneUpRumbleTutorial = matchInProgress == false && Managers.Tutorial.IsTutorialComplete(RUMBLE_TUTORIAL_1_ID) == false;
		bool showFirstMatchRumbleTutorial = matchInProgress == true && Managers.Tutorial.IsTutorialComplete(RUMBLE_TUTORIAL_2_ID) == false;

		// If a tutorial will be shown, touch stays off until the end of this routine. Otherwise it
		// is re-enabled now, while the animation still runs.
		if (showTuneUpRumbleTutorial == false && showFirstMatchRumbleTutorial == false)
		{
			touchEnabled = true;
		}

		// Same match on an already built display: set the values without transitions. The new
		// kills are still animated further down.
		if (_displayInitialized == true && newMatchStarted == false && eventInProgress == true) // same match still running on an initialized display, set values without animation
		{
			CurrentMatchDisplay.initialize(currentEvent, data.CurrentMatch, lastPlayerPoints, lastOpponentPoints, false);
			yield return null;
		}
		else // display is new, a new match started, or the event ended, animate change
		{
			if (matchInProgress == false)
			{
				if (Managers.GuildWar.LastMatchResultsViewed == false)
				{
					ServiceGuildWarMatchData matchData = Managers.GuildWar.GetLastMatchResult();
					
					// A result of 0 is a tie, and no popup is shown for it.
					if (matchData.Result != 0) // won or loss, not a tie
					{
						bool wait = true;

						GuildWarMatchResultPopup guildWarMatchResultPopup = Managers.Popup.Load<GuildWarMatchResultPopup>(GuildWarMatchResultPopupPrefab).Init(matchData, currentEvent);
						guildWarMatchResultPopup.setOnHide((a) => { wait = false; });
						guildWarMatchResultPopup.Show();

						while (wait) { yield return null; }
					}
				}
			}
			else if (newMatchStarted && eventInProgress)
			{
				bool wait = true;
				// A new match has started, so show the screen with an empty result
				ServiceGuildWarMatchData emptyMatchData = new ServiceGuildWarMatchData();
				// An empty result of 0 marks the start of a match rather than a finished one.
				emptyMatchData.Result = 0; // tie

				GuildWarMatchResultPopup guildWarMatchResultPopup = Managers.Popup.Load<GuildWarMatchResultPopup>(GuildWarMatchResultPopupPrefab).Init(emptyMatchData, currentEvent);
				guildWarMatchResultPopup.setOnHide((a) =>
				{
					// Save this match's state for popups
					Managers.GuildWar.LastMatchID = data.CurrentMatch.MatchID;
					Managers.GuildWar.LastPlayerGuildPoints = data.CurrentMatch.PlayerGuildKills;
					Managers.GuildWar.LastOpponentGuildPoints = data.CurrentMatch.OpponentGuildKills;
					wait = false;
				});
				guildWarMatchResultPopup.Show();

				while (wait) { yield return null; }
			}
			
			// On the first update nothing is on screen yet, so there is nothing to move out.
			if (_displayInitialized)
			{
				// Transition out UI before changing it so user can focus on the changes
				Managers.Audio.PlaySound("GuildWar/SFX_island_move");
				LeftCliffAnimator.Play("moveOut");
				RightCliffAnimator.Play("moveOut");
				Go.addTween(new GoTween(SkyRedTintFader, 1f, new GoTweenConfig()
														.floatProp("alpha", (0f))));

				foreach (ParticleSystem particle in _particleSystems)
				{
					particle.Stop();
				}

				// Hide the go button and text that visible
				GameObject otherButtonOnScreen = (matchInProgress == true) ? WaitingText : FightButton;
				// Only the button that has to leave gets tweened out: up 0.5, then down 5.5, a net
				// 5 off screen.
				if (otherButtonOnScreen == _currentButtonOnScreen)
				{
					GoTweenChain buttonChain = new GoTweenChain();
					buttonChain.autoRemoveOnComplete = true;
					buttonChain.append(new GoTween(otherButtonOnScreen.transform, 0.1f, new GoTweenConfig()
																							.localPosition(new Vector3(0, 0.5f, 0), true)
																							.setEaseType(GoEaseType.QuadOut)));
					buttonChain.append(new GoTween(otherButtonOnScreen.transform, 0.25f, new GoTweenConfig()
																							.localPosition(new Vector3(0, -5.5f, 0), true)
																							.setEaseType(GoEaseType.QuadIn)));
					buttonChain.play();
				}

				// Transition out UI before changing it so user can focus on the changes
				Go.addTween(new GoTween(TopCenterUI, 0.1f, new GoTweenConfig()
																.localPosition(new Vector3(0, -0.5f, 0), true)
																.setEaseType(GoEaseType.QuadOut)));
				yield return new WaitForSeconds(0.1f);

				Go.addTween(new GoTween(TopCenterUI, 0.25f, new GoTweenConfig()
																.localPosition(new Vector3(0, 2.5f, 0), true)
																.setEaseType(GoEaseType.QuadIn)));
				yield return new WaitForSeconds(0.25f);

				// A pause so the player sees the empty scene before the new values appear.
				yield return new WaitForSeconds(1f);
			}

			// Update the match display with animations for kills increasing
			CurrentMatchDisplay.initialize(currentEvent, data.CurrentMatch, lastPlayerPoints, lastOpponentPoints, true); // animate platforms while match isn't in progress since new one hasn't started yet

			yield return new WaitForSeconds(0.5f);

			// Once the event has ended, the score and fight areas stay hidden.
			TopCenterUI.gameObject.SetActive(eventInProgress);
			BottomCenterUI.gameObject.SetActive(eventInProgress);

			if (newMatchStarted && matchInProgress)
			{
				Managers.Audio.PlaySound("GuildWar/stg_kongregate_throwdown_battle_start");
			}

			// Transition in the go button and text that should be visible
			Managers.Audio.PlaySound("GuildWar/SFX_island_move");
			LeftCliffAnimator.Play("moveIn");
			RightCliffAnimator.Play("moveIn");
			Go.addTween(new GoTween(SkyRedTintFader, 1f, new GoTweenConfig()
													.floatProp("alpha", (1f))));
			GameObject buttonToShow = (matchInProgress == true) ? FightButton : WaitingText;
			// Moved in only when it differs from the button already shown, so the same button
			// never slides up twice.
			if (buttonToShow != _currentButtonOnScreen)
			{
				_currentButtonOnScreen = buttonToShow;
				GoTweenChain buttonChain = new GoTweenChain();
				buttonChain.autoRemoveOnComplete = true;
				buttonChain.append(new GoTween(buttonToShow.transform, 0.25f, new GoTweenConfig()
																					.localPosition(new Vector3(0, 5.5f, 0), true)
																					.setEaseType(GoEaseType.QuadIn)));
				buttonChain.append(new GoTween(buttonToShow.transform, 0.1f, new GoTweenConfig()
																					.localPosition(new Vector3(0, -0.5f, 0), true)
																					.setEaseType(GoEaseType.QuadOut)));
				buttonChain.play();
			}

			// Update rankings tabs
			if (matchInProgress)
			{
				Vector3 playerRankingTabPosition = PlayerRankingsTab.transform.localPosition;
				playerRankingTabPosition.x = 0.27f;

				Vector3 opponentRankingTabPosition = OpponentRankingsTab.transform.localPosition;
				opponentRankingTabPosition.x = -0.27f;

				Go.addTween(new GoTween(PlayerRankingsTab.transform, 0.2f, new GoTweenConfig()
																			.localPosition(playerRankingTabPosition)
												.setEaseType(GoEaseType.QuadIn)));

				Go.addTween(new GoTween(OpponentRankingsTab.transform, 0.2f, new GoTweenConfig()
																				.localPosition(opponentRankingTabPosition)
																				.setEaseType(GoEaseType.QuadIn)));
			}
			else
			{
				Vector3 playerRankingTabPosition = PlayerRankingsTab.transform.localPosition;
				playerRankingTabPosition.x = -0.5f;

				Vector3 opponentRankingTabPosition = OpponentRankingsTab.transform.localPosition;
				opponentRankingTabPosition.x = 0.5f;

				Go.addTween(new GoTween(PlayerRankingsTab.transform, 0.2f, new GoTweenConfig()
																			.localPosition(playerRankingTabPosition)
																			.setEaseType(GoEaseType.QuadIn)));

				Go.addTween(new GoTween(OpponentRankingsTab.transform, 0.2f, new GoTweenConfig()
																				.localPosition(opponentRankingTabPosition)
																				.setEaseType(GoEaseType.QuadIn)));
			}

			// Transition in UI after changing it so user can focus on the changes
			Go.addTween(new GoTween(TopCenterUI, 0.25f, new GoTweenConfig()
															.localPosition(new Vector3(0, -2.5f, 0), true)
															.setEaseType(GoEaseType.QuadIn)));
			yield return new WaitForSeconds(0.25f);
			Go.addTween(new GoTween(TopCenterUI, 0.1f, new GoTweenConfig()
															.localPosition(new Vector3(0, 0.5f, 0), true)
															.setEaseType(GoEaseType.QuadOut)));
			yield return new WaitForSeconds(0.1f);

			yield return new WaitForSeconds(0.5f);
			
			// Turn on particle effects
			if (matchInProgress)
			{
				foreach (ParticleSystem particle in _particleSystems)
				{
					particle.Play();
				}
			}

			yield return new WaitForSeconds(0.5f);
		}

		// Animate kills updates for previous match
		if (lastPlayerPoints > 0 || lastOpponentPoints > 0)
		{
			// Save the totals before the animation starts, so the next update measures its
			// difference from these and the same kills are never animated twice.
			Managers.GuildWar.LastPlayerGuildPoints = data.CurrentMatch.PlayerGuildKills;
			Managers.GuildWar.LastOpponentGuildPoints = data.CurrentMatch.OpponentGuildKills;

			yield return StartCoroutine(CurrentMatchDisplay.animatePointsChange(lastPlayerPoints, lastOpponentPoints));
		}

		// If there is no match in progress, say how the reward is recieved
		if (eventInProgress == false)
		{
			if (currentEvent.HasClaimed)
			{
				Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Rumble has ended. You've already claimed the rewards.", "Guild Rumble Ended And Rewards Claimed Message"));
			}
			else
			{
				Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Rumble has ended. Rewards will be distrubuted shortly.", "Guild Rumble Ended Message"));
			}
		}

		// Later updates take the non-animated path unless a new match has started or the event has
		// ended.
		_displayInitialized = true;
		_isAnimating = false;

		_explosionCoroutine = StartCoroutine(ShowExplosion());

		if (showTuneUpRumbleTutorial == true && Managers.Tutorial.IsActive == false)
		{
			Managers.Tutorial.EventTriggered("guildWarWaitingForMatch");
		}
		else if (showFirstMatchRumbleTutorial == true && Managers.Tutorial.IsActive == false)
		{
			// Auto complete the first tutorial since it's not needed any more
			Managers.Tutorial.AutoCompleteTutorial(RUMBLE_TUTORIAL_1_ID);
			Managers.Tutorial.EventTriggered("guildWarMatchInProgress");
		}

		touchEnabled = true;
	}
	#endregion

	#region Click Events
	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	public void ShowGuildChatPopup()
	{
		KongregateAPI api = KongregateAPI.GetAPI();
		
		api.Mobile.OpenKongregateWindow("guild_chat");
	}

	public void OnFight()
	{
		ServiceGuildWarData data = Managers.GuildWar.CurrentGuildWar.GuildWarData;

		if (data == null)
		{
			return;
		}
		// Not enough energy, inform the player
		if (data.Energy == 0)
		{
			Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Energy refreshes with each match.", "Guild Rumble Energy Message"), duration: 4);
			return;
		}

		touchEnabled = false;

		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."));

		Managers.GuildWar.FightGuildWar((FightGuildWarResponse res)=> { 
											loading.Hide();
											if (res.Response.Result)
											{
												Managers.Screen.NavigateTo(TScreen.Combat);
											}
											else
											{
												// Touch is restored only on failure. On success the
												// screen navigates away.
												touchEnabled = true;
											}
											return; });

		return;
	}

	public void ShowMatchRankings()
	{
		// This compares the match start time, not the event end time, so the tabs open only after
		// a match has begun.
		bool eventInProgress = Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < AbstractManagers.GameTime.seconds;

		if(eventInProgress == false)
		{
			return; // do nothing if event is not in progress yet
		}
		
		// The popup is stored so OnUpdateGuildWarStatus can defer updates while it is visible.
		_rankingsPopup = Managers.Popup.Load<GuildWarMatchRankingsPopup>(GuildWarMatchRankingsPopupPrefab);
		_rankingsPopup.Init(Managers.GuildWar.CurrentGuildWar, false, PlayerRankingsTab).Show();
	}

	public void ShowOpponentMatchRankings()
	{
		bool eventInProgress = Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < AbstractManagers.GameTime.seconds;

		if(eventInProgress == false)
		{
			return; // do nothing if event is not in progress yet
		}
		
		_rankingsPopup = Managers.Popup.Load<GuildWarMatchRankingsPopup>(GuildWarMatchRankingsPopupPrefab);
		_rankingsPopup.Init(Managers.GuildWar.CurrentGuildWar, true, OpponentRankingsTab).Show();
	}

	public void ShowEventPopup()
	{
		_infoPopup = Managers.Popup.Load<EventInfoPopup>(GuildWarInfoPopupPrefab);
		
		// The info popup is hidden before OnFight runs, so the fight request starts from an
		// unobstructed screen.
		Action fightClicked = () => { _infoPopup.Hide(); OnFight(); };
		
		_infoPopup.SetOnFight(fightClicked);

		_infoPopup.Init(Managers.GuildWar.CurrentGuildWar);
		_infoPopup.Show();
	}

	public void ShowRewardsPopup()
	{
		_rewardsPopup = Managers.Popup.Load<EventRewardTiersPopup>(GuildWarRewardsPopupPrefab);
		_rewardsPopup.Init(Managers.GuildWar.CurrentGuildWar, (int)RankingsType.PLAYER);
		_rewardsPopup.Show();
	}

	public void EnergyTap()
	{
		Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Energy refreshes with each match.", "Guild Rumble Energy Message"), duration: 4);
	}

	#endregion
}
