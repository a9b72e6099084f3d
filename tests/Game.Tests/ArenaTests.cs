/*
 * Drives the arena, events, challenges, quests and event-reward flows through a TestGame whose
 * server state is adjusted in the constructor lambda. Each manager request goes through game.Call,
 * which returns the server's response to the callback. The tests then compare the client managers
 * with the server's copy of the player, read under the State lock. The last two tests check that a
 * repeated claim and a challenge with no energy are refused without changing either side.
 */
using System.Text.Json.Nodes;
using System.Linq;
using UnityEngine;
using Xunit;

public class ArenaTests
{
	[Fact]
	public void ArenaRivalRefreshBattlesRankingsAndTiers()
	{
		using (TestGame game = new TestGame(s =>
		{
			// Starts with 95 arena points and zero stamina, with the stamina last updated 300
			// seconds ago. The stamina value read below is whatever the client derives from this
			// state.
			s["pvp_data"]["points"] = 95;
			s["user_data"]["stamina"] = 0;
			s["user_data"]["last_stam_update_time"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 300;
		}))
		{
			// Platinum is rank id 3, and 95 points is not platinum.
			Assert.Equal(3, Managers.Arena.GetPlatinumRank().Id);
			Assert.False(Managers.Arena.PlayerPvPLevelData.IsPlatinum);
			game.Call<GetArenaOpponentResponse>(cb => Managers.Arena.GetArenaOpponent(cb));
			Assert.Equal("Rival", Managers.Arena.PVPOpponent.Name);
			Assert.Equal(30, Managers.Arena.PVPOpponent.GoldReward);

			int gold = Managers.Player.SoftCurrency, stamina = Managers.Player.Stamina;
			// A refresh costs 20 gold and replaces the opponent with id 5002, named Challenger.
			Assert.Equal(5002, game.Call<RefreshArenaOpponentResponse>(cb => Managers.Arena.RefreshArenaOpponent(cb)).OpponentID);
			Assert.Equal("Challenger", Managers.Arena.PVPOpponent.Name);
			Assert.Equal(gold - 20, Managers.Player.SoftCurrency);

			// Starting the battle records opponent 5002 and the hunting battle type, and costs one
			// stamina.
			Assert.True(game.Call<StartArenaBattleResponse>(cb => Managers.Arena.StartArenaBattle(cb)).Response.Result);
			Assert.Equal(5002, Managers.Combat.CombatData.EnemyID);
			Assert.Equal(ServiceCombatData.BATTLE_HUNTING, Managers.Combat.CombatData.BattleType);
			Assert.Equal(stamina - 1, Managers.Player.Stamina);
			// Skipping resolves the battle as a win. Points go from 95 to 107. Gold went to
			// gold-20 on the refresh and ends at gold+20, so the win paid 40.
			Assert.Equal((true, 107, gold + 20), (game.Call<PlayCardResponse>(cb => Managers.Combat.SkipPlayCard(cb)).BattleData.IsWinner, Managers.Arena.PlayerPvPData.Points, Managers.Player.SoftCurrency));
			Assert.Equal((2, 300), (Managers.Arena.PlayerPvPData.Level, Managers.Arena.PlayerPvPData.NextLevelPoints));

			// A practice battle sets the practice type and costs no stamina, so stamina stays one
			// below the start.
			game.Call<StartArenaBattleResponse>(cb => Managers.Arena.StartPracticeBattle(cb));
			Assert.Equal(ServiceCombatData.BATTLE_PRACTICE, Managers.Combat.CombatData.BattleType);
			Assert.Equal(stamina - 1, Managers.Player.Stamina);

			GetRankingsResponse rankings = game.Call<GetRankingsResponse>(cb => Managers.Arena.GetGlobalRankings(cb));
			// Rankings come back in this order, with Stat as a string and a level for each entry.
			Assert.Equal(new[] { "Challenger", "Rival", "Player" }, rankings.Rankings.Select(r => r.Name));
			Assert.Equal(new[] { ("150", 2), ("60", 1), ("40", 1) }, rankings.Rankings.Select(r => (r.Stat, r.Level)));
			lock (game.Server.State)
			{
				Assert.Equal(stamina - 1, (int)game.Server.State["user_data"]["stamina"]);
				Assert.Equal(gold + 20, (int)game.Server.State["user_data"]["money"]);
			}
		}
	}

	[Fact]
	public void EventsRankingsMilestonesRewardsCyclesAndEventMap()
	{
		// Sets a stale rank of 5 on the first event. The rankings call below must replace it with
		// the server's rank of 2.
		using (TestGame game = new TestGame(s => s["active_events"][0]["rank"] = 5))
		{
			// Ids of 800 or more are left out, so only events 1, 2 and 3 are compared.
			Assert.Equal(new[] { 1, 2, 3 }, Managers.Events.ActiveEvents.Select(e => e.EventID).Where(id => id < 800));
			ServiceEventData raid = Managers.Events.CurrentPVEEvent;
			Assert.Equal(new[] { 1001, 1002 }, Managers.Mission.CampaignMissions(raid.Campaigns[0]).Select(m => m.ID));
			Assert.NotNull(Managers.Mission.UnlockedMissionData(1001));

			GetRankingsResponse rankings = game.Call<GetRankingsResponse>(cb => Managers.Events.GetEventRankings(1, cb));
			Assert.Equal((2, "150"), rankings.Rankings.Where(r => r.UserId == Managers.Player.UserID).Select(r => (r.Rank, r.Stat)).Single());
			Assert.Equal(2, Managers.Events.GetEvent(1).Rank);

			int gold = Managers.Player.SoftCurrency;
			Assert.Equal(1, Managers.Events.EventWithUnclaimedMilestoneRewards());
			// The claims in this test pay 100, 200, 60 and 80 gold. Their total of 440 is checked
			// on the client and on the server.
			Assert.Equal(100, game.Call<ClaimEventRewardsResponse>(cb => Managers.Events.StartCoroutine(Managers.Events.ClaimMilestoneRewards(1, cb))).rewards.SoftCurrency);
			Assert.False(Managers.Events.HasUnclaimedEventMilestoneRewards(1));

			Assert.Equal(2, Managers.Events.EventWithUnclaimedRewards());
			Assert.Equal(200, game.Call<ClaimEventRewardsResponse>(cb => Managers.Events.StartCoroutine(Managers.Events.ClaimEventRewards(2, cb))).rewards.SoftCurrency);
			Assert.True(Managers.Events.GetEvent(2).HasClaimed);

			Assert.Equal(3, Managers.Events.EventWithUnclaimedMilestoneRewards());
			// Claims event 3's cycling milestone rewards. Only the pair {3, 1} is then left in the
			// unclaimed list, and that is claimed next.
			Assert.Equal(60, game.Call<ClaimEventRewardsResponse>(cb => Managers.Events.StartCoroutine(Managers.Events.ClaimCyclingMilestoneRewards(3, 2, cb))).rewards.SoftCurrency);
			Assert.Equal(new[] { 3, 1 }, Managers.Events.EventsWithUnclaimedRewards().Single());
			Assert.Equal(80, game.Call<ClaimEventRewardsResponse>(cb => Managers.Events.StartCoroutine(Managers.Events.ClaimCyclingEventRewards(3, 1, cb))).rewards.SoftCurrency);
			Assert.Empty(Managers.Events.EventsWithUnclaimedRewards());
			Assert.Equal(gold + 440, Managers.Player.SoftCurrency);
			lock (game.Server.State)
			{
				Assert.Equal(gold + 440, (int)game.Server.State["user_data"]["money"]);
				// The cycling event claim is expected to mark its previous_event as claimed on the
				// server.
				Assert.True((bool)game.Server.State["active_events"][2]["previous_event"]["has_claimed"]);
			}

			EventBannerView banner = new GameObject("Banner", typeof(EventBannerView)).GetComponent<EventBannerView>();
			banner.StorePrefab = new GameObject("Store", typeof(AssetPrefab)).GetComponent<AssetPrefab>();
			banner.CardPrefabs = new AssetPrefab[0];
			banner.WebImageBackground = new GameObject("Picture", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			banner.ShowFullSizedDetails = true;
			// An event with only an id and a picture URL, and no end time, must still download its
			// picture and show the background. The assert message states that expectation.
			banner.initialize(new ServiceEventData(new DorvaDex.Data.JSONObject("{\"id\": 9, \"web_picture_large\": \"" + game.Server.Url + "banner.png\"}")));
			Assert.True(game.RunUntil(() => banner.WebImageBackground.gameObject.activeSelf), "an event with no end time never shows its picture");
		}
	}

	[Fact]
	public void ChallengeStartRefillAndRewardShop()
	{
		// Gives challenge 1 an energy icon asset so the energy bar has something to load.
		using (TestGame game = new TestGame(s => s["active_events"][2]["challenge_data"]["energy_prefab"] = new JsonObject { ["asset"] = "HardCurrencyIconLarge" }))
		{
			ChallengeEnergyBar bar = new GameObject("EnergyBar", typeof(ChallengeEnergyBar)).GetComponent<ChallengeEnergyBar>();
			bar.IconAsset = new GameObject("Icon", typeof(AssetPrefab)).GetComponent<AssetPrefab>();
			bar.TimeText = new GameObject("Time", typeof(TMPro.TextMeshPro)).GetComponent<TMPro.TextMeshPro>();
			bar.TimeFrame = new GameObject("TimeFrame");
			bar.initialize(Managers.Challenge.GetChallenge(1).ChallengeData);
			// Before the start, the bar is shown with its timer frame hidden. After StartChallenge
			// spends energy down to 2, the frame appears.
			Assert.True(game.RunUntil(() => bar.gameObject.activeSelf && !bar.TimeFrame.activeSelf));
			Assert.True(game.Call<StartChallengeResponse>(cb => Managers.Challenge.StartChallenge(1, cb)).Response.Result);
			Assert.True(game.RunUntil(() => bar.TimeFrame.activeSelf));
			Assert.Equal((ServiceCombatData.BATTLE_CHALLENGE, 1), (Managers.Combat.CombatData.BattleType, Managers.Combat.CombatData.MissionID));
			Assert.Equal(2, Managers.Challenge.GetChallenge(1).ChallengeData.Energy);

			int gems = Managers.Player.HardCurrency, gold = Managers.Player.SoftCurrency;
			// A recharge costs 10 gems and brings the energy to 3, on the client and on the
			// server.
			Managers.Store.RechargeChallengeEnergy(1);
			Assert.True(game.RunUntil(() => Managers.Challenge.GetChallenge(1).ChallengeData.Energy == 3));
			Assert.Equal(gems - 10, Managers.Player.HardCurrency);

			// Buying store item 11 from the challenges popup is awaited until item 3's count
			// reaches 0. The reward popup shows +100, and gold rises by 100.
			Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(11), "challenges_popup");
			Assert.True(game.RunUntil(() => Managers.Items.GetNumItem(3) == 0));
			Assert.Equal("+100", game.Shown<RewardPopup>(p => p.BuyContinueContainer.activeSelf).ScrollArea.contentContainer.GetComponentInChildren<TMPro.TextMeshPro>().text);
			Assert.Equal(gold + 100, Managers.Player.SoftCurrency);
			lock (game.Server.State)
			{
				Assert.Equal(3, (int)game.Server.State["active_events"][2]["challenge_data"]["energy"]["current_value"]);
				Assert.Equal(gems - 10, (int)game.Server.State["user_data"]["tokens"]);
			}
			// The skipped challenge battle is a win that leaves event 3 at 40 points and item 3's
			// count at 1.
			Assert.Equal((true, 40, 1), (game.Call<PlayCardResponse>(cb => Managers.Combat.SkipPlayCard(cb)).BattleData.IsWinner, Managers.Events.GetEvent(3).Points, Managers.Items.GetNumItem(3)));
		}
	}

	[Fact]
	public void FinishedQuestIsCompletedWithItsRewards()
	{
		using (TestGame game = new TestGame())
		{
			// The default state holds exactly one finished achievement, id 2.
			Assert.Equal(2, Assert.Single(Managers.Achievement.GetFinishedAchievements()).AchievementID);
			int gold = Managers.Player.SoftCurrency;

			// With AutoShowCompleted on, the quest-complete popup appears. Once the finished list
			// is empty it is hidden, and a reward popup lists +50 and +2.
			Managers.Achievement.AutoShowCompleted = true;
			game.Shown<QuestCompletePopup>(p => Managers.Achievement.GetFinishedAchievements().Count == 0).Hide();
			RewardPopup shown = game.Shown<RewardPopup>(p => p.ContinueContainer.activeSelf);
			Assert.Equal(new[] { "+50", "+2" }, shown.ScrollArea.contentContainer.GetComponentsInChildren<TMPro.TextMeshPro>().Select(t => t.text));
			Assert.Equal(gold + 50, Managers.Player.SoftCurrency);
			lock (game.Server.State)
				Assert.Equal(2, (int)game.Server.State["completed_achievements"].AsArray().Single()["status"]);

			int opened = -1;
			_MessengerCallbacks.Callback<int> showChallenges = id => opened = id;
			Messenger<int>.AddListener("SHOW_CHALLENGES", showChallenges);
			try
			{
				// A challenge-type quest's GoToQuest is expected to send SHOW_CHALLENGES with id
				// 0.
				new ServiceAchievementData { Type = ServiceAchievementData.QUEST_TYPE_CHALLENGE }.GoToQuest();
				Assert.Equal(0, opened);
			}
			finally { Messenger<int>.RemoveListener("SHOW_CHALLENGES", showChallenges); }
		}
	}

	[Fact]
	public void ClaimedEventRewardsCannotBeClaimedAgain()
	{
		using (TestGame game = new TestGame())
		{
			game.Call<ClaimEventRewardsResponse>(cb => Managers.Events.StartCoroutine(Managers.Events.ClaimEventRewards(2, cb)));
			int gold = Managers.Player.SoftCurrency;

			// A second claim of event 2 fails with null rewards, and gold stays the same on both
			// sides.
			ClaimEventRewardsResponse again = game.Call<ClaimEventRewardsResponse>(cb => Managers.Events.StartCoroutine(Managers.Events.ClaimEventRewards(2, cb)));
			Assert.False(again.Response.Result);
			Assert.Null(again.rewards);
			Assert.Equal(gold, Managers.Player.SoftCurrency);
			lock (game.Server.State)
				Assert.Equal(gold, (int)game.Server.State["user_data"]["money"]);
		}
	}

	[Fact]
	public void AChallengeWithItsEnergySpentCannotStart()
	{
		// Challenge 1 starts with zero energy, so the start is refused with "Not enough Might" and
		// no combat data is created.
		using (TestGame game = new TestGame(s => s["active_events"][2]["challenge_data"]["energy"]["current_value"] = 0))
		{
			StartChallengeResponse refused = game.Call<StartChallengeResponse>(cb => Managers.Challenge.StartChallenge(1, cb));
			Assert.False(refused.Response.Result);
			Assert.Equal("Not enough Might", refused.Response.ResultMessage);
			Assert.Null(Managers.Combat.CombatData);
		}
	}
}
