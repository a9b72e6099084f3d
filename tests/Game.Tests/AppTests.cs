/*
 * Runs a live TestGame to test the app-level managers end to end: analytics, device notifications,
 * asset bundles and audio, the lost-connection screen, Steam purchases, debug scenes, screen
 * navigation, popups and the back key. Each test builds a TestGame, optionally editing the test
 * server's starting state through the constructor lambda. It then advances frames with RunUntil
 * and checks both the client managers and, under a lock on game.Server.State, what the server
 * recorded. Navigate and Recorded are shared helpers that wait for screen input to come back and
 * for a matching analytics event. Messenger listeners and localization sources that a test adds
 * are removed in finally blocks, so they last only for that test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DorvaDex;
using GameServer;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AppTests
{
	/// <summary>Navigates and runs frames until the screen has loaded.</summary>
	static void Navigate(TestGame game, TScreen screen, Dictionary<string, string> screenParams = null)
	{
		// Waits first, so that a screen still loading from setup or an earlier navigation does not
		// make NavigateTo refuse. If the wait times out, the message names that cause.
		Assert.True(game.RunUntil(() => tk2dUIManager.Instance.InputEnabled), "a screen is still loading");
		// NavigateTo returns false when navigation is refused, for example before the managers are
		// ready or while another screen is loading. The navigation tests further down check both
		// of these cases.
		Assert.True(Managers.Screen.NavigateTo(screen, screenParams));
		// Input being enabled again is taken as the sign that the new screen has finished loading.
		Assert.True(game.RunUntil(() => tk2dUIManager.Instance.InputEnabled));
	}

	/// <summary>Runs frames until the server has recorded an analytics event of this category whose field has this value.</summary>
	static Call Recorded(TestGame game, string category, string field, string value)
	{
		// Holds the newest match found so far, so the caller gets that event after the loop ends.
		Call found = null;
		// Reads Events under the same State lock the tests use. LastOrDefault picks the most
		// recent matching event. The bool that RunUntil returns is ignored here, because the
		// assert below reports a failure with the category and field.
		game.RunUntil(() => { lock (game.Server.State) return (found = game.Server.Events.LastOrDefault(e => e.Str("category") == category && e.Str(field) == value)) != null; });
		Assert.True(found != null, "no " + category + " event with " + field + "=" + value);
		return found;
	}

	/// <summary>
	/// Creates a new GameObject with the given name and a component of type T attached, and returns
	/// that component so it can be wired into a scene controller's fields.
	/// </summary>
	static T Text<T>(string name) where T : Component
	{
		return new GameObject(name, typeof(T)).GetComponent<T>();
	}

	[Fact]
	public void AnalyticsEventsReachTheServerAndKongregateWithTheCommonFields()
	{
		// The server's common_fields carry player_level 2. The check further down expects it on
		// the Kongregate event as the string "2", not the number.
		using (TestGame game = new TestGame(s => s["common_fields"] = new JsonObject { ["player_level"] = 2 }))
		{
			// Boot alone is expected to record a startup event and a tutorial event with item_id
			// 10.
			Recorded(game, "app_event", "startup", "1");
			Recorded(game, "tutorial", "item_id", "10");

			// Pausing records a focus=0 event carrying session_length. Resuming records a focus=1
			// event carrying time_in_background.
			Host.Pause(true);
			Assert.NotEmpty(Recorded(game, "app_event", "focus", "0").Str("session_length"));
			Host.Pause(false);
			Assert.NotEmpty(Recorded(game, "app_event", "focus", "1").Str("time_in_background"));

			// No frames run between sending and checking. The Kongregate event is therefore
			// expected to be recorded at once, as a pair of event name and field dictionary.
			Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object> { { "nav_element_name", "shop_button" } });
			var sent = KongregateAPI.GetAPI().Analytics.Events.Last();
			Assert.Equal("nav_actions", sent.Key);
			Assert.Equal("shop_button", sent.Value["nav_element_name"]);
			// The event is checked for player_id set to the authenticated user id, alongside the
			// caller's own field.
			Assert.Equal(Managers.Authentication.UserID, sent.Value["player_id"]);
			Assert.Equal("2", sent.Value["player_level"]);
		}
	}

	[Fact]
	public void NotificationsAreScheduledReplacedAndCancelledOnTheDevice()
	{
		using (TestGame game = new TestGame())
		{
			// Scheduling stores the device notification id under the key notification.<name> in
			// PlayerPrefs. EtceteraAndroid.Scheduled maps that id to its (seconds, title) pair.
			Managers.Notification.ScheduleNotification("Energy", 600, "Energy Recharged!", "Come back to battle!");
			int first = PlayerPrefs.GetInt("notification.Energy");
			Assert.Equal((600L, "Energy Recharged!"), EtceteraAndroid.Scheduled[first]);
			// Rescheduling Energy drops the earlier id, as the check below confirms, so each name
			// holds at most one notification. Research adds a second entry.
			Managers.Notification.ScheduleNotification("Energy", 300, "Energy Recharged!", "Come back to battle!");
			Managers.Notification.ScheduleNotification("Research", 900, "Research Complete!", "See what you've discovered!");
			Assert.False(EtceteraAndroid.Scheduled.ContainsKey(first));
			// Only the replacement Energy entry at 300 seconds and the Research entry at 900
			// seconds remain.
			Assert.Equal(new[] { 300L, 900L }, EtceteraAndroid.Scheduled.Values.Select(n => n.seconds).OrderBy(n => n));

			// The notifications PlayerPrefs string lists every scheduled name followed by a comma.
			// After Research is cancelled only "Energy," is left.
			Managers.Notification.CancelNotification("Research");
			Assert.Equal("Energy,", PlayerPrefs.GetString("notifications"));
			// Resuming the app clears every scheduled notification and removes its PlayerPrefs
			// key.
			Host.Pause(false);
			Assert.Empty(EtceteraAndroid.Scheduled);
			Assert.False(PlayerPrefs.HasKey("notification.Energy"));
		}
	}

	[Fact]
	public void AGuestGetsNoNotificationsWhenTheAppPauses()
	{
		// This player has Guest status. After the app pauses, the device's scheduled set is
		// expected to be empty even though Energy was scheduled just before.
		using (TestGame game = new TestGame(s => s["user_data"]["energy"] = 2))
		{
			Managers.Notification.ScheduleNotification("Energy", 600, "Energy Recharged!", "Come back to battle!");
			Assert.Equal(TPlayerStatus.Guest, Managers.Player.Status);
			Host.Pause(true);
			Assert.Empty(EtceteraAndroid.Scheduled);
		}
	}

	[Fact]
	public void BundlesLoadFromTheAssetServerThenSpritesPrefabsSoundsAndLocalizedText()
	{
		// Adds a Loading key so that the bundle loading text can be localized. The source is
		// removed in the finally block because LocalizationManager.Sources is shared by every
		// test.
		LanguageSource source = new GameObject("I2Languages").AddComponent<LanguageSource>();
		source.Import_CSV("UI Test", "Key,English\nLoading,Loading\n", eSpreadsheetUpdateMode.Merge, ',');
		LocalizationManager.Sources.Add(source);
		try
		{
			// Adds a second bundle, id 2, that is not preloaded. The total count becomes 2, and
			// bundle 2 stays unloaded until something asks for it.
			using (TestGame game = new TestGame(s => s["asset_bundles"].AsArray().Add(new JsonObject { ["id"] = 2, ["bundle_name"] = "bundle2.unity3d", ["preload"] = false })))
			{
				Assert.Equal(2, Managers.Assets.totalBundlesCount);
				Assert.False(Managers.Assets.isBundleLoaded(2));
				Sprite sprite = null;
				bool called = false;
				// Bundle 2 has no icon_gold sprite, so the callback receives null. The request
				// still loads and caches the bundle, as the next checks show.
				Managers.Sprite.LoadSprite("icon_gold", 2, s => { called = true; sprite = s; });
				Assert.True(game.RunUntil(() => called));
				Assert.Null(sprite);
				Assert.True(Managers.Assets.isBundleLoaded(2) && Managers.Assets.isBundleCached(2));
				Assert.Equal("Loading: 100%", Managers.Assets.LoadingText.text);

				AssetPrefab icon = new GameObject("Icon").AddComponent<AssetPrefab>();
				called = false;
				// The callback is set before LoadAsset so that it sees the result.
				// ChallengeItemIcon from bundle 2 yields a null GameObject.
				icon.SetCallback(go => called = go == null);
				icon.LoadAsset("ChallengeItemIcon", 2);
				Assert.True(game.RunUntil(() => called));
				called = false;
				icon.SetCallback(go => called = go.GetComponent<CardViewFull>() != null);
				// Loading from ServiceAssetPrefabData completes without running any frames,
				// because called is checked directly. It adds one child under the icon with a
				// CardViewFull component.
				icon.LoadAsset(new ServiceAssetPrefabData { assetName = "Card" });
				Assert.True(called);
				Assert.Equal(1, icon.transform.childCount);

				// With bundle 2 listed in keepBundleIDs it stays loaded across the move to Map.
				// Moving on to Home unloads it, though it stays cached.
				Managers.Assets.keepBundleIDs = new[] { 2 };
				Navigate(game, TScreen.Map);
				Assert.True(Managers.Assets.isBundleLoaded(2));
				Navigate(game, TScreen.Home);
				Assert.False(Managers.Assets.isBundleLoaded(2));
				Assert.True(Managers.Assets.isBundleCached(2));

				AudioManager audio = Managers.Audio;
				AudioClip click = new AudioClip(), beep = new AudioClip(), theme = new AudioClip(), battle = new AudioClip(), boss = new AudioClip();
				audio.SoundBank["UI/click"] = click;
				audio.DefaultSound = beep;
				// A name found in SoundBank plays its own clip. An unknown name such as UI/none
				// falls back to DefaultSound.
				audio.PlaySound("UI/click");
				Assert.True(audio.soundfxSource.clip == click && audio.soundfxSource.isPlaying);
				audio.soundfxSource.Stop();
				audio.PlaySound("UI/none");
				Assert.Same(beep, audio.soundfxSource.clip);
				audio.PlayMusic(theme);
				audio.PlayMusic(battle);
				// Runs enough frames for one crossfade, treating a frame as 1/30 second, plus 5
				// more. For example, a MusicCrossFadeTime of 1 second gives 35 frames. The false
				// predicate makes RunUntil run the full count.
				game.RunUntil(() => false, (int)(audio.MusicCrossFadeTime * 30) + 5);
				// Music alternates between two sources. After a finished fade exactly one of them
				// is playing, at full volume.
				AudioSource music = new[] { audio.musicSource, audio.musicSource2 }.Single(s => s.isPlaying);
				Assert.True(music.clip == battle && music.volume == 1f);
				// Switching back to theme and then to boss only 10 frames later interrupts a fade
				// partway through. The end state must still be boss alone at volume 1.
				audio.PlayMusic(theme);
				game.RunUntil(() => false, 10);
				audio.PlayMusic(boss);
				game.RunUntil(() => false, (int)(audio.MusicCrossFadeTime * 30) + 5);
				music = new[] { audio.musicSource, audio.musicSource2 }.Single(s => s.isPlaying);
				Assert.True(music.clip == boss && music.volume == 1f);

				// The sound and music mutes are separate. Turning the sound setting off leaves
				// music unmuted, and the server's flags.sound becomes 0.
				audio.SoundMuted = true;
				Managers.Player.SoundSetting = false;
				Assert.False(audio.MusicMuted);
				Assert.True(game.RunUntil(() => { lock (game.Server.State) return (int?)game.Server.State["user_data"]["flags"]["sound"] == 0; }));
				Managers.Player.MusicSetting = false;
				Assert.True(audio.MusicMuted);
				audio.soundfxSource.Stop();
				// With sound muted, even a known clip does not start playing.
				audio.PlaySound("UI/click");
				Assert.False(audio.soundfxSource.isPlaying);
			}
		}
		finally
		{
			LocalizationManager.Sources.Remove(source);
		}
	}

	[Fact]
	public void ABundleThatFailsToLoadStaysUnloadedAndCanBeTriedAgain()
	{
		// Adds bundle 3, whose bundle name the asset server is expected not to have, so every load
		// of it fails.
		using (TestGame game = new TestGame(s => s["asset_bundles"].AsArray().Add(new JsonObject { ["id"] = 3, ["bundle_name"] = "missing.unity3d", ["preload"] = false })))
		{
			int loaded = 0;
			_MessengerCallbacks.Callback<int> onLoaded = id => loaded++;
			Messenger<int>.AddListener("BUNDLE_LOADED", onLoaded);
			try
			{
				// Runs twice to show that a failed load leaves nothing stuck. Each attempt starts
				// loading, the loading flag clears, and the bundle ends neither loaded nor cached.
				for (int attempt = 0; attempt < 2; attempt++)
				{
					Managers.Assets.loadBundle(3);
					Assert.True(Managers.Assets.isLoadingInProgress);
					Assert.True(game.RunUntil(() => !Managers.Assets.isLoadingInProgress));
					Assert.False(Managers.Assets.isBundleLoaded(3) || Managers.Assets.isBundleCached(3));
				}
				// BUNDLE_LOADED never fires for a failed load.
				Assert.Equal(0, loaded);
			}
			finally
			{
				Messenger<int>.RemoveListener("BUNDLE_LOADED", onLoaded);
			}
		}
	}

	/// <summary>The LostConnection scene's controller with its texts and retry button, as the scene holds it.</summary>
	static ConnectionLostSceneController LostConnectionScene()
	{
		// The object is kept inactive while the controller's fields are assigned. Unity runs the
		// component's Awake and OnEnable only when SetActive(true) is called, by which point every
		// field is filled.
		GameObject scene = new GameObject("ConnectionLost");
		scene.SetActive(false);
		ConnectionLostSceneController lost = scene.AddComponent<ConnectionLostSceneController>();
		lost.MessageText = Text<TextMeshPro>("Message");
		lost.RetryText = Text<TextMeshPro>("RetryText");
		lost.RetryButton = new GameObject("RetryButton");
		lost.RetryButtonTexts = new[] { Text<TextMeshPro>("RetryLabel") };
		scene.SetActive(true);
		return lost;
	}

	[Fact]
	public void ASlowServerIsSignalledAndTheLostConnectionRetryRestartsTheGame()
	{
		// Records the order in which NETWORK_SLOW and NETWORK_NORMAL fire.
		List<string> network = new List<string>();
		Callback onSlow = () => network.Add("slow"), onNormal = () => network.Add("normal");
		Messenger.AddListener("NETWORK_SLOW", onSlow);
		Messenger.AddListener("NETWORK_NORMAL", onNormal);
		try
		{
			// The slow-network threshold is set to half a second.
			using (TestGame game = new TestGame(s => s["config_data"]["slow_network_time"] = 0.5))
			{
				// The request is made while this test holds the server's State lock, and the test
				// expects the reply to be held back by that lock. NETWORK_SLOW must fire before
				// the lock is released. NETWORK_NORMAL follows once the reply arrives.
				lock (game.Server.State)
				{
					Managers.Initialization.GetVersion();
					Assert.True(game.RunUntil(() => network.Count > 0));
				}
				Assert.True(game.RunUntil(() => network.Count > 1));
				Assert.Equal(new[] { "slow", "normal" }, network);

				Navigate(game, TScreen.LostConnection);
				ConnectionLostSceneController lost = LostConnectionScene();
				Assert.True(lost.RetryButton.activeSelf);
				// After one frame on the lost-connection screen, Managers.Screen is null. The
				// controller has set its message and the retry label.
				game.RunUntil(() => false, 1);
				Assert.True(Managers.Screen == null);
				Assert.Equal("Oops... Server Connection Lost", lost.MessageText.text);
				Assert.Equal("Reconnect", lost.RetryButtonTexts[0].text);

				int inits;
				// Counts init calls before retrying. The retry must add exactly one init and end
				// on the Home screen.
				lock (game.Server.State) inits = game.Server.Calls.Count(c => c == "init");
				lost.OnRetry();
				Assert.True(game.RunUntil(() => Managers.Screen != null && Managers.Screen.CurrentScreen == TScreen.Home));
				lock (game.Server.State) Assert.Equal(inits + 1, game.Server.Calls.Count(c => c == "init"));
			}
		}
		finally
		{
			Messenger.RemoveListener("NETWORK_SLOW", onSlow);
			Messenger.RemoveListener("NETWORK_NORMAL", onNormal);
		}
	}

	[Fact]
	public void TheLostConnectionRetryWaitsForTheServer()
	{
		using (TestGame game = new TestGame())
		{
			Navigate(game, TScreen.LostConnection);
			ConnectionLostSceneController lost = LostConnectionScene();
			// With the server stopped, a retry hides the button and shows the retry text. When the
			// attempt fails, the button returns, the text hides, and the scene stays
			// LostConnection.
			game.Server.Stop();
			lost.OnRetry();
			Assert.True(!lost.RetryButton.activeSelf && lost.RetryText.gameObject.activeSelf);
			Assert.True(game.RunUntil(() => lost.RetryButton.activeSelf));
			Assert.False(lost.RetryText.gameObject.activeSelf);
			Assert.Equal("LostConnection", SceneManager.GetActiveScene().name);
		}
	}

	[Fact]
	public void SteamGivesNoTicketAndTheServerRefusesASteamPurchaseWithoutASteamUser()
	{
		using (TestGame game = new TestGame())
		{
			// Without Steam running, the auth ticket is an empty string and there is no Steam user
			// id.
			Assert.Equal(string.Empty, Managers.Steam.GetAuthTicket());
			Assert.Null(Managers.Steam.SteamUserID);

			// The Steam purchase manager is added to the App object and started by hand.
			IAPSteamManager steam = Managers.App.gameObject.AddComponent<IAPSteamManager>();
			steam.Startup();
			string failed = null;
			_MessengerCallbacks.Callback<string> onFailed = m => failed = m;
			Messenger<string>.AddListener("IAP_PURCHASE_FAILED", onFailed);
			try
			{
				// The purchase still calls the server's initSteamPurchase and logs a
				// start_purchase analytics event. It then fails through IAP_PURCHASE_FAILED with
				// the message checked below.
				steam.Purchase("gold_pack");
				Assert.True(game.RunUntil(() => failed != null));
			}
			finally
			{
				Messenger<string>.RemoveListener("IAP_PURCHASE_FAILED", onFailed);
			}
			Assert.Equal("Steam is not running.", failed);
			lock (game.Server.State) Assert.Contains("initSteamPurchase", game.Server.Calls);
			var start = KongregateAPI.GetAPI().Analytics.Events.Last(e => e.Key == "start_purchase");
			Assert.Equal("gold_pack", start.Value["product_id"]);
		}
	}

	[Fact]
	public void DebugAndTestScreensRunTheirFramesAndGoBackHome()
	{
		using (TestGame game = new TestGame())
		{
			// Starts from Shop rather than Home, so that GoBack's return to Home can be observed.
			Navigate(game, TScreen.Shop);
			GameObject scene = new GameObject("DebugScene");
			// The debug scene object is kept inactive while its controllers and children are
			// wired, and activated once everything is in place.
			scene.SetActive(false);
			DebugSceneController debug = scene.AddComponent<DebugSceneController>();
			debug.Main3D = new GameObject("Main3D");
			debug.MainCanvas = new GameObject("MainCanvas");
			GameObject still = new GameObject("Still"), moving = new GameObject("Moving");
			still.transform.SetParent(debug.Main3D.transform, false);
			moving.transform.SetParent(debug.Main3D.transform, false);
			TestSceneController test = scene.AddComponent<TestSceneController>();
			test.MainCanvas = scene.AddComponent<CanvasGroup>();
			scene.AddComponent<Reporter>().enabled = false;
			scene.AddComponent<ReporterMessageReceiver>().enabled = false;
			scene.AddComponent<DebugReporter>();
			FPSCounter fps = new GameObject("FPS").AddComponent<FPSCounter>();
			scene.SetActive(true);

			// After 30 frames the Still child is expected at the origin and the Moving child
			// slightly below it. The test controller enables touch and its canvas. The Reporter
			// components, added disabled, are enabled, and the FPS counter object is deactivated.
			game.RunUntil(() => false, 30);
			Assert.Equal(Vector3.zero, still.transform.localPosition);
			Assert.InRange(moving.transform.localPosition.y, -0.04f, -0.03f);
			Assert.True(test.touchEnabled && test.MainCanvas.interactable);
			Assert.True(scene.GetComponent<Reporter>().enabled && scene.GetComponent<ReporterMessageReceiver>().enabled);
			Assert.False(fps.gameObject.activeSelf);

			// Cleanup empties Main3D. The extra frame is needed because Unity destroys objects at
			// the end of the frame.
			debug.Cleanup();
			game.RunUntil(() => false, 1);
			Assert.Equal(0, debug.Main3D.transform.childCount);
			debug.GoBack();
			Assert.True(game.RunUntil(() => Managers.Screen.CurrentScreen == TScreen.Home && tk2dUIManager.Instance.InputEnabled));
			// A destroyed Unity object compares equal to null. Going back home therefore destroys
			// the debug scene object and leaves the test canvas non-interactable.
			Assert.True(scene == null && !test.MainCanvas.interactable);
		}
	}

	[Fact]
	public void EachScreenLoadsItsSceneWithItsParamsAndPopupsQueueUntilTheScreenChanges()
	{
		using (TestGame game = new TestGame())
		{
			// Maps each screen to the scene it must load. Home comes last, so the loop ends on
			// Home, and the check after the loop shows that asking for Home while already on Home
			// is refused.
			var scenes = new Dictionary<TScreen, string> {
				{ TScreen.Intro, "IntroScreen" }, { TScreen.EditDeck, "EditDeckScreen" }, { TScreen.Map, "MapScreen" }, { TScreen.EventMap, "EventMapScreen" },
				{ TScreen.Shop, "ShopScreen" }, { TScreen.PvP, "PvPScreen" }, { TScreen.Combat, "CombatScreen" }, { TScreen.Research, "ResearchScreen" },
				{ TScreen.GuildWar, "GuildWarScreen" }, { TScreen.GuildSiege, "GuildSiegeScreen" }, { TScreen.HeroSquad, "HeroSquadScreen" },
				{ TScreen.LostConnection, "LostConnection" }, { TScreen.Transition, "TransferScreen" }, { TScreen.Home, "HomeScreen" } };
			foreach (var screen in scenes)
			{
				TScreen from = Managers.Screen.CurrentScreen;
				// Each navigation passes the screen it came from as the from parameter. That value
				// is checked against both PreviousScreen and ScreenParams.
				Navigate(game, screen.Key, new Dictionary<string, string> { { "from", from.ToString() } });
				Assert.Equal(screen.Value, SceneManager.GetActiveScene().name);
				Assert.Equal(screen.Key, Managers.Screen.CurrentScreen);
				Assert.Equal(from, Managers.Screen.PreviousScreen);
				Assert.Equal(from.ToString(), Managers.Screen.ScreenParams["from"]);
			}
			Assert.False(Managers.Screen.NavigateTo(TScreen.Home));

			// A loading popup opened over a message popup becomes visible, and the message popup
			// is hidden.
			MessagePopup message = Managers.Popup.Message("Saved", null, null, 0);
			LoadingPopup loading = Managers.Popup.Loading("Loading");
			Assert.True(game.RunUntil(() => loading.State == Popup.TState.Visible && message.IsHidden));
			// The next popup is queued behind the others. Hiding the loading popup brings back the
			// earlier message, not the queued one, so one popup is open and the queue is not
			// empty.
			MessagePopup next = Managers.Popup.Load<MessagePopup>(Managers.Popup.MessagePopupPrefab).Init("Next");
			next.ShowOrQueue();
			loading.Hide();
			Assert.True(game.RunUntil(() => message.State == Popup.TState.Visible));
			Assert.True(loading == null && next.IsHidden && Managers.Popup.openPopupCount == 1 && !Managers.Popup.queueIsEmpty);

			// Changing screen clears ScreenParams, destroys both message popups and empties the
			// popup queue.
			Navigate(game, TScreen.Map);
			Assert.Empty(Managers.Screen.ScreenParams);
			Assert.True(message == null && next == null && Managers.Popup.queueIsEmpty);
		}
	}

	[Fact]
	public void NavigationIsRefusedBeforeTheManagersAreReadyAndWhileAScreenLoads()
	{
		// toHome: false leaves the game in BootLoader instead of moving it to Home.
		using (TestGame game = new TestGame(toHome: false))
		{
			Assert.True(game.RunUntil(() => Managers.Screen != null && Managers.Screen.Status == TManagerStatus.Started));
			// The screen manager has started while the managers as a whole are not yet ready, and
			// navigation is refused in that window.
			Assert.False(AbstractManagers.IsReady);
			Assert.False(Managers.Screen.NavigateTo(TScreen.Shop));
			Assert.Equal("BootLoader", SceneManager.GetActiveScene().name);

			Assert.True(game.RunUntil(() => Managers.Screen.CurrentScreen != TScreen.None));
			Navigate(game, TScreen.Map);
			// Navigation to Research is accepted. A request for Shop while Research is still
			// loading is refused, and Research is the screen that ends up loaded.
			Assert.True(Managers.Screen.NavigateTo(TScreen.Research));
			Assert.False(Managers.Screen.NavigateTo(TScreen.Shop));
			Assert.True(game.RunUntil(() => tk2dUIManager.Instance.InputEnabled));
			Assert.Equal("ResearchScreen", SceneManager.GetActiveScene().name);
			Assert.Equal(TScreen.Research, Managers.Screen.CurrentScreen);
		}
	}

	[Fact]
	public void BackKeyGoesToTheTutorialThenTheTopPopupThenTheScreen()
	{
		// Gives the TransferScreen scene a main camera with a tk2dUICamera.
		Host.RegisterScene("TransferScreen", () => new GameObject("Main Camera", typeof(Camera), typeof(tk2dUICamera)).tag = "MainCamera");
		int back = 0;
		Callback onBack = () => back++;
		Messenger.AddListener("BACK_BUTTON_PRESSED", onBack);
		try
		{
			using (TestGame game = new TestGame())
			{
				Navigate(game, TScreen.Transition);
				MessagePopup popup = Managers.Popup.Message("Saved", null, null, 0);
				Assert.True(game.RunUntil(() => popup.State == Popup.TState.Visible));
				// The first back press closes the top popup and does not send BACK_BUTTON_PRESSED.
				Managers.Screen.NavigateBack();
				Assert.True(game.RunUntil(() => popup == null));
				Assert.Equal(0, back);

				// With no popup open, a back press sends BACK_BUTTON_PRESSED.
				Managers.Screen.NavigateBack();
				Assert.Equal(1, back);

				popup = Managers.Popup.Message("Saved", null, null, 0);
				Assert.True(game.RunUntil(() => popup.State == Popup.TState.Visible));
				Managers.Tutorial.ActivateTutorial(5);
				Assert.True(Managers.Tutorial.IsVisible);
				// With a tutorial active, a back press leaves the popup visible through 30 frames
				// and sends no message.
				Managers.Screen.NavigateBack();
				game.RunUntil(() => popup == null, 30);
				Assert.True(popup.IsVisible);
				Assert.Equal(1, back);
			}
		}
		finally
		{
			Messenger.RemoveListener("BACK_BUTTON_PRESSED", onBack);
		}
	}
}
