/*
 * Plays missions against a TestGame whose server state each test seeds through an optional lambda.
 * Each test then checks both the client managers and the server's JSON state. game.Call issues a
 * manager call and returns the response its callback receives. RunUntil waits for effects that
 * arrive later, such as UI changes or a restart. The tests cover a win with rewards and an unlock,
 * a loss that pays nothing, energy refill and refusal, a forfeit, and resuming a half-played
 * battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class CombatTests
{
	[Fact]
	public void AMissionPlayedToVictoryPaysItsRewardAndUnlocksTheNext()
	{
		using (TestGame game = new TestGame(s =>
		{
			// The battlefield combo flag and one owned combo of cards 10001 and 10002 let autoplay
			// pair two cards, which the Card2UID and playBattlefieldCard checks below depend on.
			s["user_data"]["battlefield_combos"] = 1;
			s["user_combos"] = JsonNode.Parse("[{\"card_id\":10101,\"cards\":{\"card1\":10001,\"card2\":10002}}]");
		}))
		{
			Assert.False(Managers.Mission.TutorialMissionsActive);
			int gold = Managers.Player.SoftCurrency, xp = Managers.Player.XP, energy = Managers.Player.Energy, cards = Managers.Deck.Inventory.Count;
			// The energy bar is built by hand with the two parts it toggles. Its timer frame is
			// hidden while energy is full, so the test waits for that before spending energy.
			PvEBar bar = new GameObject("PvEBar", typeof(PvEBar)).GetComponent<PvEBar>();
			bar.TimeText = new GameObject("Time", typeof(TMPro.TextMeshPro)).GetComponent<TMPro.TextMeshPro>();
			bar.TimeFrame = new GameObject("TimeFrame");
			Assert.True(game.RunUntil(() => !bar.TimeFrame.activeSelf));
			Assert.True(game.Call<StartMissionResponse>(cb => Managers.Mission.StartMission(101, cb)).Response.Result);
			Assert.Equal(101, Managers.Combat.CombatData.MissionID);
			Assert.Equal(energy - 1, Managers.Player.Energy);
			Assert.True(game.RunUntil(() => bar.TimeFrame.activeSelf), "the energy timer stays hidden after energy is spent");

			// Each pass plays the first two autoplay ids as one play until the battle reports an
			// outcome.
			while (!Managers.Combat.CombatData.HasOutcome)
			{
				List<int> auto = Managers.Combat.CombatData.AutoplayCardIds;
				game.Call<PlayCardResponse>(cb => Managers.Combat.PlayCard(auto[0], auto[1], cb));
			}

			Assert.True(Managers.Combat.CombatData.IsWinner);
			Assert.Contains(Managers.Combat.CombatData.Turns, t => t.Plays.Any(p => p.Card2UID > 0));
			Assert.Contains("playBattlefieldCard", game.Server.Calls);
			Assert.Equal(gold + 50, Managers.Player.SoftCurrency);
			Assert.Equal(xp + 20, Managers.Player.XP);
			Assert.True(Managers.Mission.CheckMissionCompletion(101));
			Assert.Equal(102, Managers.Mission.UnlockedMissionID);
			Assert.Equal(2, Managers.Mission.UnlockedMissionData(101).Level);
			Assert.Equal(101, Managers.Mission.UnlockedMissionReward);
			Assert.Equal(new[] { 10004 }, Managers.Combat.CombatData.Rewards.Single().Cards.Select(c => c.ID));
			// The reward card is appended after the cards counted before the battle, so skipping
			// that count leaves exactly the new card.
			Assert.Equal(10004, Managers.Deck.Inventory.Skip(cards).Single().CardID);
			// The rewards open as the board scene opens them, from the boot's prefabs.
			Managers.Popup.Load<RewardPopup>().Init(Managers.Combat.CombatData.Rewards[0], null, true, "UI/lanvimex_crate_open", "Battle Rewards").ShowOrQueue();
			Assert.Equal("+20", game.Shown<RewardPopup>(p => p.ContinueContainer.activeSelf).GetComponentInChildren<XPReward>().Text.text);
			lock (game.Server.State)
			{
				Assert.Null(game.Server.State["active_battle_data"]);
				Assert.Equal(gold + 50, (int)game.Server.State["user_data"]["money"]);
			}
		}
	}

	[Fact]
	public void ABattleSkippedToDefeatPaysAndUnlocksNothing()
	{
		// The deck is cut to one unit, so the skipped play ends in defeat.
		using (TestGame game = new TestGame(s => s["user_decks"][0]["units"] = JsonNode.Parse("[{\"unit_index\":2,\"unit_id\":10002,\"level\":1}]")))
		{
			int gold = Managers.Player.SoftCurrency;
			game.Call<StartMissionResponse>(cb => Managers.Mission.StartMission(101, cb));
			game.Call<PlayCardResponse>(cb => Managers.Combat.SkipPlayCard(cb));

			Assert.True(Managers.Combat.CombatData.IsLoser);
			Assert.False(Managers.Combat.CombatData.HasRewards);
			Assert.Equal(gold, Managers.Player.SoftCurrency);
			Assert.False(Managers.Mission.CheckMissionCompletion(101));
			Assert.Null(Managers.Mission.UnlockedMissionData(102));
		}
	}

	[Fact]
	public void EnergyRefillsOverTimeAndTooLittleRefusesTheMission()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		using (TestGame game = new TestGame(s =>
		{
			s["user_data"]["energy"] = 0;
			s["user_data"]["energy_recharge_time"] = 600;
			// Worked numbers: 900 seconds at 600 per point refill one point, with 300 seconds
			// already spent toward the next. The player starts at 1, and after spending it the
			// timer reads at most 300.
			s["user_data"]["last_energy_update_time"] = now - 900;
		}))
		{
			Assert.Equal(1, Managers.Player.Energy);
			Assert.True(game.Call<StartMissionResponse>(cb => Managers.Mission.StartMission(101, cb)).Response.Result);
			Assert.Equal(0, Managers.Player.Energy);
			Assert.InRange(Managers.Player.EnergyRechargeTimeLeft, 290, 300);
			long battle = Managers.Combat.CombatData.BattleID;

			// With no energy, a second start is refused, and the running battle's id and the
			// server's energy stay unchanged.
			Assert.False(game.Call<StartMissionResponse>(cb => Managers.Mission.StartMission(101, cb)).Response.Result);
			Assert.Equal(battle, Managers.Combat.CombatData.BattleID);
			lock (game.Server.State)
				Assert.Equal(0, (int)game.Server.State["user_data"]["energy"]);
		}
	}

	[Fact]
	public void AForfeitLosesTheBattleAndAPlayAfterItIsRefused()
	{
		using (TestGame game = new TestGame())
		{
			game.Call<StartMissionResponse>(cb => Managers.Mission.StartMission(101, cb));
			// The card id is taken before the forfeit so that the refused play names a card that
			// was playable.
			int card = Managers.Combat.CombatData.AutoplayCardIds[0];
			Assert.True(game.Call<PlayCardResponse>(cb => Managers.Combat.ForfeitBattle(cb)).BattleData.IsLoser);

			PlayCardResponse refused = game.Call<PlayCardResponse>(cb => Managers.Combat.PlayCard(card, 0, cb));
			Assert.False(refused.Response.Result);
			Assert.Null(refused.BattleData);
			Assert.True(Managers.Combat.CombatData.IsLoser);
			Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<MessagePopup>() != null));
		}
	}

	[Fact]
	public void ABattleInProgressIsResumedAfterARestart()
	{
		using (TestGame game = new TestGame(s => s["user_decks"][0]["units"].AsArray().Add(JsonNode.Parse("{\"unit_index\":4,\"unit_id\":10004,\"level\":1}"))))
		{
			game.Call<StartMissionResponse>(cb => Managers.Mission.StartMission(101, cb));
			List<int> auto = Managers.Combat.CombatData.AutoplayCardIds;
			game.Call<PlayCardResponse>(cb => Managers.Combat.PlayCard(auto[0], auto[1], cb));
			ServiceCombatData played = Managers.Combat.CombatData;

			Startup.RestartGame();
			Assert.True(game.RunUntil(() => Managers.Screen != null && Managers.Screen.CurrentScreen == TScreen.Combat));
			// After the restart the game returns to the combat screen and holds the rebuilt battle
			// in PrevBattleData.
			ServiceCombatData resumed = Managers.Combat.PrevBattleData;
			Assert.Equal(played.BattleID, resumed.BattleID);
			Assert.Equal(new[] { auto[0] }, resumed.AttackerFieldUIDs);
			// The turn after resumeTurn is the one just played. That turn's draw is already in the
			// hand, and the last turn carries no draws.
			Assert.Equal(played.Turns.Last().Turn, resumed.Turns[resumed.resumeTurn + 1].Turn);
			Assert.Contains(played.Turns.Last().Draws.Single().CardUID, resumed.AttackerHand);
			Assert.Empty(resumed.Turns.Last().Draws);
			Assert.Equal(3, resumed.AttackerHand.Count);
		}
	}
}
