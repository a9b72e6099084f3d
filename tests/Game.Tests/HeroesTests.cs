/*
 * Covers hero training, the hero squad, commander unlocks, the tutorial, player settings and
 * profile, the age prompt and account sync against a seeded test server. Read and Ok shorten
 * server-state reads and response checks. AtHome is the wait condition used after each restart.
 * Settings and names reach the server in the background, so tests poll the server state with
 * RunUntil.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DorvaDex;
using UnityEngine;
using Xunit;

public class HeroesTests
{
	/// <summary>
	/// Reads under the lock the tests take for direct server access and returns a deep copy, so the
	/// node stays usable after the lock is released. A missing part yields null, which the
	/// training_level check below relies on.
	/// </summary>
	static JsonNode Read(TestGame game, System.Func<JsonObject, JsonNode> part)
	{
		lock (game.Server.State) return part(game.Server.State)?.DeepClone();
	}

	static bool Ok(GameServiceResponse response) { return response.Response.Result; }

	/// <summary>
	/// Screen is null while the game restarts, so it is checked before the current screen is read.
	/// </summary>
	static bool AtHome() { return Managers.Screen != null && Managers.Screen.CurrentScreen == TScreen.Home; }

	[Fact]
	public void AHeroTrainsRushesAndCompletesTheSquadIsSetAndAHeroBought()
	{
		using (TestGame game = new TestGame())
		{
			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.StartHeroTraining(2001, cb))));
			ServiceUserTaskData task = Managers.HeroTraining.GetCurrentTrainingTasks().Single();
			Assert.Equal(2001, task.TaskID1);
			Assert.Equal(1, Managers.Items.GetNumItem(1));

			// Rushing spends hard currency, here leaving 40 of 50, and makes the task completable
			// at once.
			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.RushHeroTraining(task.Index, cb))));
			Assert.Equal(40, Managers.Player.HardCurrency);
			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.CompleteHeroTraining(task.Index, cb))));
			Assert.Empty(Managers.HeroTraining.GetCurrentTrainingTasks());

			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.SetHeroSquad(new List<int> { 2001 }, cb))));
			HeroSquadResponse squad = game.Call<HeroSquadResponse>(cb => Managers.HeroTraining.GetHeroSquad(cb));
			Assert.Equal(1, Managers.HeroTraining.GetCommander(2001).TrainingLevel);
			Assert.Equal(new[] { 2001 }, Managers.HeroTraining.GetSquadHeroes().Select(h => h.CardID));
			// The float drop boost is compared with a precision of three decimal places.
			Assert.Equal(0.05f, squad.boostTotals.Single(b => b.BoostType == "drop").Multiplier, 3);

			Assert.True(Ok(game.Call<UnlockCommanderResponse>(cb => Managers.Deck.UnlockCommander(2002, cb))));
			Assert.True(Managers.Deck.GetCommander(2002).IsUnlocked);
			Assert.Equal(300, Managers.Player.SoftCurrency);
			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.UpdateHeroTraining(cb))));
			Assert.Equal(1, (int)Read(game, s => s["user_heroes"][0]["training_level"]));
			Assert.Empty(Read(game, s => s["user_tasks"]).AsArray());
		}
	}

	[Fact]
	public void TrainingAlreadyRunningNotDoneYetOrAlreadyRushedIsRefused()
	{
		// Seeding the first training level at 5400 seconds keeps the task running when completion
		// is attempted.
		using (TestGame game = new TestGame(s => s["training_levels"][0]["time_required"] = 5400))
		{
			game.Call<GameServiceResponse>(cb => Managers.HeroTraining.StartHeroTraining(2001, cb));
			GameServiceResponse again = game.Call<GameServiceResponse>(cb => Managers.HeroTraining.StartHeroTraining(2001, cb));
			Assert.Equal("A hero is already in training.", again.Response.ResultMessage);

			ServiceUserTaskData task = Managers.HeroTraining.GetCurrentTrainingTasks().Single();
			Assert.False(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.CompleteHeroTraining(task.Index, cb))));
			Assert.Single(Managers.HeroTraining.GetCurrentTrainingTasks());
			Assert.Equal(1, Managers.Items.GetNumItem(1));
			// The refused completion leaves the task in place and no training level on the server.
			Assert.Null(Read(game, s => s["user_heroes"][0]["training_level"]));

			// The rush price is read before rushing because it depends on the time left, which
			// rushing ends. With 5400 seconds left the price is 15 gems.
			int cost = Managers.Store.GetFinishNowCost(task.EndTime - AbstractManagers.GameTime.seconds);
			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.RushHeroTraining(task.Index, cb))));
			// A second rush of the same task is refused, so both balances lose the price only
			// once.
			Assert.False(Ok(game.Call<GameServiceResponse>(cb => Managers.HeroTraining.RushHeroTraining(task.Index, cb))));
			Assert.Equal(15, cost);
			Assert.Equal(50 - cost, Managers.Player.HardCurrency);
			Assert.Equal(50 - cost, (int)Read(game, s => s["user_data"]["tokens"]));
		}
	}

	[Fact]
	public void TheTutorialRunsItsStepsOnTheGamesEventsAndWaitsForEach()
	{
		using (TestGame game = new TestGame())
		{
			GameObject button = new GameObject("ProfileButton");
			// The button is registered before SCENE_READY starts the tutorial, so the highlight
			// step has its target.
			Managers.Tutorial.SetHighlightable(button);
			Messenger.Broadcast("SCENE_READY");
			Assert.True(game.RunUntil(() => Managers.Tutorial.IsVisible, 10));
			// The current step waits for a tap, so NAME_ENTERED is not accepted yet.
			Assert.False(Managers.Tutorial.EventTriggered(TutorialEvents.NAME_ENTERED));

			Assert.True(Managers.Tutorial.EventTriggered(TutorialEvents.TAP));
			Assert.True(game.RunUntil(() => Object.FindObjectOfType<TutorialHighlightView>() != null, 10));
			TutorialHighlightView highlight = Object.FindObjectOfType<TutorialHighlightView>();
			Assert.Same(button, highlight.Target);
			highlight.OnClick();

			Assert.True(game.RunUntil(() => Object.FindObjectOfType<NameInputView>() != null, 10));
			Assert.Null(Object.FindObjectOfType<TutorialHighlightView>());
			NameInputView input = Object.FindObjectOfType<NameInputView>();
			// The padded input reaches the server trimmed, as the last wait checks.
			input.TextInput.Text = " Commander Kay ";
			input.ConfirmAndClose(null);
			Assert.True(game.RunUntil(() => Managers.Tutorial.IsTutorialComplete(5), 100));
			Assert.False(Managers.Tutorial.IsVisible);

			// IsVisible is already false when step 5 completes, so the tutorial's end is awaited
			// separately through IsActive.
			Assert.True(game.RunUntil(() => !Managers.Tutorial.IsActive, 100));
			Assert.True(Managers.Tutorial.IsTutorialComplete(5));
			Assert.True(game.RunUntil(() => (string)Read(game, s => s["user_data"]["name"]) == "Commander Kay", 100));
		}
	}

	[Fact]
	public void TheTutorialsCallsGiveTheStarterPackAnUpgradeCardARushAndTheSkip()
	{
		// A research task with an end time still ahead gives the tutorial rush something to
		// finish.
		using (TestGame game = new TestGame(s => s["user_tasks"] = JsonNode.Parse(
			"[{\"task_type\": 1, \"task_index\": 7, \"slot_index\": 0, \"task_id_1\": 10001, \"task_id_2\": 10002, \"start_time\": 0, \"end_time\": 2000000000}]")))
		{
			// Starter pack 1 sets commander 2002 as both the deck's and the starting commander and
			// adds card 10003.
			Assert.True(Ok(game.Call<SetTutorialPackResponse>(cb => Managers.Player.SetTutorialStarterPack(1, cb))));
			Assert.Equal(2002, Managers.Deck.CurrentDeckCommander.CardID);
			Assert.Equal(2002, Managers.Deck.GetStartingCommanderID());
			Assert.True(Managers.Deck.IsCardInInventory(10003));

			TutorialGiveUpgradeCardResponse upgrade = game.Call<TutorialGiveUpgradeCardResponse>(cb => Managers.Deck.TutorialGiveUpgradeCard(cb));
			Assert.Equal(new[] { 10201 }, upgrade.cards);
			Assert.Equal(10201, Managers.Deck.GetUpgradeBoostsInInventory().Single().CardID);

			Assert.True(Ok(game.Call<RushComboResearchResponse>(cb => Managers.Combo.TutorialRushResearch(0, cb))));
			Assert.True(Managers.Player.taskData.Single().EndTime <= AbstractManagers.GameTime.seconds);

			Assert.True(Ok(game.Call<SkipTutorialResponse>(cb => Managers.Player.SkipTutorial(cb))));
			Assert.True(Managers.Tutorial.IsTutorialComplete(5));
			// The skip marks step 5 complete and sets the server's tutorial flag to 1.
			Assert.Equal(1, (int)Read(game, s => s["user_data"]["flags"]["tutorial"]));
		}
	}

	[Fact]
	public void TheNameOptionsAndProfileAreKeptOnTheServer()
	{
		using (TestGame game = new TestGame())
		{
			Managers.Player.PlayerName = "Commander Kay";
			Managers.Player.MusicSetting = false;
			Managers.Player.SoundSetting = false;
			Managers.Player.CombatSpeedSetting = 2;
			Managers.Player.AutoPilotSetting = true;
			Managers.Player.VfxSetting = false;
			Managers.Player.EnergyNotifSetting = false;
			Managers.Player.GuildWarMatchNotifSetting = false;
			// Polls until the name and all five flags reach the server, with the flags joined as
			// 0,0,2,1,0.
			Assert.True(game.RunUntil(() => (string)Read(game, s => s["user_data"]["name"]) == "Commander Kay"
				&& string.Join(",", new[] { "music", "sound", "speed", "autopilot", "high_quality_vfx" }.Select(f => Read(game, s => s["user_data"]["flags"][f]))) == "0,0,2,1,0", 100));
			// The energy notification choice is checked in PlayerPrefs rather than among the
			// server flags.
			Assert.Equal(0, PlayerPrefs.GetInt("energy_notifications", 1));

			// The money is changed only on the server. Refresh pulls it in, and the checks after
			// show that the refresh kept the settings.
			lock (game.Server.State) game.Server.State["user_data"]["money"] = 777;
			Managers.Player.Refresh();
			Assert.True(game.RunUntil(() => Managers.Player.SoftCurrency == 777, 100));
			Assert.False(Managers.Player.MusicSetting || Managers.Player.SoundSetting);
			Assert.Equal(2, Managers.Player.CombatSpeedSetting);
			Assert.True(Managers.Player.AutoPilotSetting);

			GetUserProfileResponse profile = game.Call<GetUserProfileResponse>(cb => Managers.Player.GetPlayerProfile(4001, cb));
			Assert.Equal("Vex", profile.UserData.Name);
			Assert.Equal(9, profile.UserData.Level);
			Assert.Equal(2002, profile.CommanderData.CardID);
			Assert.Equal(2, profile.UserData.CardsByRarity[1]);
			Assert.Equal("Red Fang", profile.GuildData.Name);

			// After the restart, the guild war and VFX settings are still off.
			Startup.RestartGame();
			Assert.True(game.RunUntil(AtHome));
			Assert.False(Managers.Player.GuildWarMatchNotifSetting || Managers.Player.VfxSetting);
		}
	}

	[Fact]
	public void ANameTheServerRefusesGoesBackToTheKeptOne()
	{
		using (TestGame game = new TestGame())
		{
			Managers.Player.PlayerName = "<script>";
			Assert.Equal("<script>", Managers.Player.PlayerName);
			// The name shows at once, then falls back to the name the server keeps when the server
			// refuses it.
			Assert.True(game.RunUntil(() => Managers.Player.PlayerName == "Player", 100));
			Assert.Equal("Player", (string)Read(game, s => s["user_data"]["name"]));
		}
	}

	[Fact]
	public void AnUnderAgeAnswerIsKeptAsThePlayersAge()
	{
		using (TestGame game = new TestGame())
		{
			Assert.Equal(0, Managers.Analytics.PlayerAge);
			COPPACompliancePopup popup = Managers.Popup.Load<COPPACompliancePopup>().Init();
			int accepted = 0;
			popup.setOnAcceptAction(age => accepted = age);
			popup.Show();
			// The first age answer is recorded as 10 in the analytics manager, the accept
			// callback, PlayerPrefs and the server's common fields.
			popup.OnAge1();

			Assert.True(game.RunUntil(() => Managers.Analytics.PlayerAge == 10, 100));
			Assert.Equal(10, accepted);
			Assert.Equal(10, PlayerPrefs.GetInt("user_age"));
			Assert.Equal(10, (int)Read(game, s => s["common_fields"]["player_age"]));
		}
	}

	[Fact]
	public void TheSyncChoiceKeepsOrTakesTheLinkedSignInAndAResetSignsInAfresh()
	{
		using (TestGame game = new TestGame())
		{
			// A sync record for user 1002 on the server makes the next start offer the sync popup.
			lock (game.Server.State) game.Server.State["account"]["sync"] = new JsonObject { ["user_id"] = "1002", ["password"] = "linked" };
			Startup.RestartGame();
			Assert.True(game.RunUntil(() => Object.FindObjectOfType<ConfirmSyncPopup>() != null));
			Object.FindObjectOfType<ConfirmSyncPopup>().DoNotSync();
			Assert.True(game.RunUntil(AtHome));
			Assert.Equal("1001", Managers.Authentication.UserID);
			Assert.True(Managers.Authentication.NoSync);

			// Declining kept user 1001 and set NoSync. ResetSync clears that choice, so the next
			// start offers the popup again.
			Managers.Authentication.ResetSync();
			Startup.RestartGame();
			Assert.True(game.RunUntil(() => Object.FindObjectOfType<ConfirmSyncPopup>() != null));
			Object.FindObjectOfType<ConfirmSyncPopup>().ConfirmSync();
			Assert.True(game.RunUntil(AtHome));
			Assert.Equal("1002", Managers.Authentication.UserID);

			// With credentials reset and sync stopped, the restart signs in as 1001 again without
			// the popup.
			Managers.Authentication.ResetCredentials();
			Managers.Authentication.StopSync();
			Startup.RestartGame();
			Assert.True(game.RunUntil(AtHome));
			Assert.Equal("1001", Managers.Authentication.UserID);
			Assert.Null(Object.FindObjectOfType<ConfirmSyncPopup>());
		}
	}
}
