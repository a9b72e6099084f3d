/*
 * Tests deck editing, card upgrades, fusion, crafting and salvage, commander unlocks and combo
 * research against the test server. Ok wraps game.Call and fails the test with the server's
 * ResultMessage unless the response reports success. Server reads part of the server state under
 * its lock and returns a copy. Successful requests are checked on both the client managers and the
 * server state. Refused requests are checked to leave both unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class CardsTests
{
	static T Ok<T>(TestGame game, Action<Action<T>> call) where T : GameServiceResponse
	{
		T response = game.Call(call);
		Assert.True(response.Response.Result, response.Response.ResultMessage);
		return response;
	}

	static JsonNode Server(TestGame game, Func<JsonObject, JsonNode> part)
	{
		// DeepClone returns a copy, so it can be read after the lock is released without later
		// server writes changing it.
		lock (game.Server.State) return part(game.Server.State).DeepClone();
	}

	[Fact]
	public void ADeckIsSavedAndReadBackFromTheServer()
	{
		using (TestGame game = new TestGame(s => {
			// Unlocks the second hero at training level 1. It also adds deck 2, whose commander is
			// a copy of hero 0, so that deck 2 can be made auto and active.
			s["user_heroes"][1]["unlocked"] = 1;
			s["user_heroes"][1]["training_level"] = 1;
			s["user_decks"].AsArray().Add(new JsonObject { ["deck_id"] = 2, ["name"] = "Deck 2", ["commander"] = s["user_heroes"][0].DeepClone(), ["units"] = new JsonArray() });
		}))
		{
			// Adds unit 4 to deck 1 and sets commander 2002 locally. The save calls below send
			// these changes to the server.
			Managers.Deck.AddCardToDeck(1, 4);
			Managers.Deck.SetDeckCommander(1, 2002);
			Assert.Equal(1, Managers.Deck.GetDeckByID(1).commander.TrainingLevel);
			Ok<SetDeckResponse>(game, cb => Managers.Deck.SaveDeck(1, cb));
			Ok<SetDeckResponse>(game, cb => Managers.Deck.SaveDeckCommander(1, cb));
			Ok<SetDeckResponse>(game, cb => Managers.Deck.SetDeckName(1, "Raiders", cb));
			Ok<SetDeckResponse>(game, cb => Managers.Deck.SetAutoDeck(2, true, cb));
			Ok<SetDeckResponse>(game, cb => Managers.Deck.SetActiveDeck(2, cb));
			AutoDeckResponse auto = Ok<AutoDeckResponse>(game, cb => Managers.Deck.GetAutoDeck(cb));
			DiscoveredCardsResponse discovered = Ok<DiscoveredCardsResponse>(game, cb => Managers.Deck.GetDiscoveredCards(cb));

			List<ServiceDeckData> before = Managers.Deck.Decks;
			// UpdateGame reloads everything from the server. The wait ends when Decks becomes a
			// new list, which shows the values below were read back rather than kept locally.
			Managers.Initialization.UpdateGame();
			Assert.True(game.RunUntil(() => Managers.Deck.Decks != before));
			ServiceDeckData deck = Managers.Deck.GetDeckByID(1);
			Assert.Equal(new[] { 1, 2, 3, 4 }, deck.cards.Select(c => c.UnitIndex));
			Assert.Equal(2002, deck.commander.CardID);
			Assert.Equal("Raiders", deck.Name);
			Assert.Equal(2, Managers.Deck.CurrentDeckID);
			Assert.True(Managers.Deck.CurrentDeck.AutoDeck);
			// The auto deck's card order, 6, 5, 4, 3, 1, 2, is also the order of the current
			// deck's cards.
			Assert.Equal(new[] { 6, 5, 4, 3, 1, 2 }, auto.AutoCards);
			Assert.Equal(auto.AutoCards, Managers.Deck.CurrentDeckCards.Select(c => c.UnitIndex));
			Assert.Equal(new[] { 10001, 10002, 10003, 10004, 10005, 10006 }, discovered.DiscoveredCards.OrderBy(c => c));
			Assert.Equal("Raiders", (string)Server(game, s => s["user_decks"][0]["name"]));
			Assert.Equal(4, Server(game, s => s["user_decks"][0]["units"]).AsArray().Count);
		}
	}

	[Fact]
	public void CardsAreUpgradedFusedCraftedRecycledAndLeadersUnlocked()
	{
		using (TestGame game = new TestGame(s => {
			// Removes the sixth unit and adds unit 7 as card 10001 at level 2, plus 10 of item
			// 10006 for crafting.
			s["user_units"].AsArray().RemoveAt(5);
			s["user_units"].AsArray().Add(new JsonObject { ["unit_index"] = 7, ["unit_id"] = 10001, ["level"] = 2 });
			s["user_items"].AsArray().Add(new JsonObject { ["id"] = 10006, ["number"] = 10 });
		}))
		{
			Assert.Equal(15, Managers.Deck.GetCard(4).SalvageValue);
			Assert.False(Managers.Deck.IsFusionAvailable(Managers.Deck.GetCard(7)));
			// Upgrading card 1 to level 2 leaves 10 salvage points.
			Ok<UpgradeCardResponse>(game, cb => Managers.Deck.UpgradeCard(1, cb));
			Assert.Equal(2, Managers.Deck.GetCard(1).Level);
			Assert.Equal(10, Managers.Player.SalvagePoints);

			Assert.Equal(7, Managers.Deck.GetFusionCardPair(Managers.Deck.GetCard(1)).UnitIndex);
			// Fusing card 1 with unit 7 keeps unit 1 at level 3. Unit 7 is removed, and deck 1
			// shows the new level.
			Assert.Equal(1, Ok<FuseCardResponse>(game, cb => Managers.Deck.FuseCard(10001, 1, 7, cb)).FusedUnitIndex);
			Assert.Equal(3, Managers.Deck.GetCard(1).Level);
			Assert.Equal(3, Managers.Deck.GetCardsInDeck(1)[0].Level);
			Assert.Null(Managers.Deck.GetCard(7));

			// An instant upgrade pays in gems and leaves 40.
			Ok<UpgradeCardResponse>(game, cb => Managers.Deck.InstantUpgradeCard(2, cb));
			Assert.Equal(2, Managers.Deck.GetCard(2).Level);
			Assert.Equal(40, Managers.Player.HardCurrency);

			// Crafting card 10006 leaves 400 gold. Its upgrade to level 2 costs 100 more, leaving
			// 300, and uses up every 10006 item.
			Ok<CraftMythicResponse>(game, cb => Managers.Deck.CraftMythic(10006, cb));
			ServiceDeckCardData titan = Managers.Deck.GetCardInInventory(10006);
			Assert.Equal(400, Managers.Player.SoftCurrency);
			Ok<UpgradeCardResponse>(game, cb => Managers.Deck.UpgradeCard(titan.UnitIndex, cb));
			Assert.Equal(2, Managers.Deck.GetCard(titan.UnitIndex).Level);
			Assert.Equal(300, Managers.Player.SoftCurrency);
			Assert.Equal(0, Managers.Items.GetNumItem(10006));

			// Salvaging units 4 and 5 adds 15 and 20 to the 10 points left earlier, giving 45,
			// which is also the server's salvage value.
			Ok<SalvageCardResponse>(game, cb => Managers.Deck.SalvageCard(4, cb));
			Ok<SalvageCardResponse>(game, cb => Managers.Deck.SalvageCards(new[] { 5 }, cb));
			Assert.Null(Managers.Deck.GetCard(4));
			Assert.Equal(10 + 15 + 20, Managers.Player.SalvagePoints);

			// Unlocking commander 2002 costs 200 gold, taking it from 300 to 100. The leader popup
			// shows the hero model named Bandit King.
			Ok<UnlockCommanderResponse>(game, cb => Managers.Deck.UnlockCommander(2002, cb));
			Assert.True(Managers.Deck.GetCommander(2002).IsUnlocked);
			Assert.Equal(2002, Managers.Deck.UnlockedCommanderID);
			Managers.Deck.ShowLeaderUnlockAndWait(null);
			Assert.Equal("Bandit King", game.Shown<LeaderUnlockPopup>(p => true).Island.model.Name);
			Assert.Equal(100, Managers.Player.SoftCurrency);

			JsonNode user = Server(game, s => s["user_data"]);
			Assert.Equal(new[] { 100, 40, 45 }, new[] { (int)user["money"], (int)user["tokens"], (int)user["salvage"] });
			// The server's remaining units have levels 3, 2, 1 and 2.
			Assert.Equal(new[] { 3, 2, 1, 2 }, Server(game, s => s["user_units"]).AsArray().Select(u => (int)u["level"]));
		}
	}

	[Fact]
	public void AComboIsResearchedAndCompletedIntoTheInventory()
	{
		using (TestGame game = new TestGame(s => {
			// Adds item 5 with a research speed-up of 600 seconds, and gives the player one of it.
			s["item_data"].AsArray().Add(new JsonObject { ["id"] = 5, ["name"] = "Lab Notes", ["research_speed_up_time"] = 600 });
			s["user_items"].AsArray().Add(new JsonObject { ["id"] = 5, ["number"] = 1 });
		}))
		{
			Ok<ResearchComboResponse>(game, cb => Managers.Combo.StartResearch(10001, 10002, 1, cb));
			// A 3600-second research starts. Each range allows about 10 seconds of run time. The
			// item takes it to 3000, the ad rush to 1200, and the paid rush to 0 for 4 gems.
			Assert.InRange(Managers.Combo.GetResearchTimeLeft(1), 3590, 3600);
			Ok<GameServiceResponse>(game, cb => Managers.Items.UseResearchSpeedUpItem(5, 1, cb));
			Assert.InRange(Managers.Combo.GetResearchTimeLeft(1), 2990, 3000);
			Ok<AdRushResearchResponse>(game, cb => Managers.Combo.AdRushResearch(1, cb));
			Assert.InRange(Managers.Combo.GetResearchTimeLeft(1), 1190, 1200);
			Ok<RushComboResearchResponse>(game, cb => Managers.Combo.RushResearch(1, cb));
			Assert.Equal(0, Managers.Combo.GetResearchTimeLeft(1));
			Assert.Equal(50 - 4, Managers.Player.HardCurrency);

			// Completing the research puts combo 10101 in the inventory, frees the slot, removes
			// the server task and leaves no item 5.
			Ok<CompleteResearchResponse>(game, cb => Managers.Combo.CompleteResearch(1, cb));
			Assert.True(Managers.Combo.IsComboInInventory(Managers.Combo.GetComboResult(10001, 10002)));
			Assert.Equal(1, Managers.Combo.ResearchSlotsAvailable());
			Assert.Equal(10101, (int)Server(game, s => s["user_combos"])[0]["card_id"]);
			Assert.Empty(Server(game, s => s["user_tasks"]).AsArray());
			Assert.Equal(0, Managers.Items.GetNumItem(5));
		}
	}

	[Fact]
	public void AnUpgradeWithoutEnoughSalvageIsRefused()
	{
		// With only 5 salvage points the upgrade is refused, and the card stays at level 1 on both
		// client and server.
		using (TestGame game = new TestGame(s => s["user_data"]["salvage"] = 5))
		{
			Assert.False(game.Call<UpgradeCardResponse>(cb => Managers.Deck.UpgradeCard(1, cb)).Response.Result);
			Assert.Equal(1, Managers.Deck.GetCard(1).Level);
			Assert.Equal(5, (int)Server(game, s => s["user_data"]["salvage"]));
			Assert.Equal(1, (int)Server(game, s => s["user_units"][0]["level"]));
		}
	}

	[Fact]
	public void ADeckUnderTheMinimumSizeOrABadNameIsNotSaved()
	{
		using (TestGame game = new TestGame())
		{
			// Removing a card takes deck 1 below the minimum size. The save is refused, and the
			// server keeps 3 units.
			Managers.Deck.RemoveCardFromDeck(1, 3);
			Assert.False(game.Call<SetDeckResponse>(cb => Managers.Deck.SaveDeck(1, cb)).Response.Result);
			Assert.Equal(3, Server(game, s => s["user_decks"][0]["units"]).AsArray().Count);

			// An empty name is refused with a message popup, and the server keeps Deck 1.
			Assert.False(game.Call<SetDeckResponse>(cb => Managers.Deck.SetDeckName(1, "", cb)).Response.Result);
			game.Shown<MessagePopup>(p => p.Message.text == "That name can't be used. Use 1 to 20 letters, digits and spaces.");
			Assert.Equal("Deck 1", (string)Server(game, s => s["user_decks"][0]["name"]));

			// With the server's decks cleared, a rename is refused as an invalid squad and the
			// local name is unchanged.
			lock (game.Server.State) game.Server.State["user_decks"].AsArray().Clear();
			Assert.False(game.Call<SetDeckResponse>(cb => Managers.Deck.SetDeckName(1, "Raiders", cb)).Response.Result);
			Assert.Equal("Deck 1", Managers.Deck.GetDeckByID(1).Name);
			game.Shown<MessagePopup>(p => p.Message.text == "Invalid squad.");
		}
	}

	[Fact]
	public void ABusyResearchSlotTakesNoOtherResearchUntilCompleted()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// Puts a one-hour research task in slot 1, so the slot is busy from the start.
		using (TestGame game = new TestGame(s => s["user_tasks"].AsArray().Add(new JsonObject { ["task_type"] = 1, ["task_index"] = 1, ["slot_index"] = 1,
			["task_id_1"] = 10001, ["task_id_2"] = 10002, ["start_time"] = now, ["end_time"] = now + 3600 })))
		{
			// Instant research into the busy slot is refused without spending any of the 50 gems.
			Assert.False(game.Call<CompleteResearchResponse>(cb => Managers.Combo.InstantResearch(10003, 10004, 1, cb)).Response.Result);
			Assert.Equal(50, Managers.Player.HardCurrency);

			// Once the tutorial rush and completion have freed the slot, instant research succeeds
			// for 30 gems.
			Ok<RushComboResearchResponse>(game, cb => Managers.Combo.TutorialRushResearch(1, cb));
			Ok<CompleteResearchResponse>(game, cb => Managers.Combo.CompleteResearch(1, cb));
			Ok<CompleteResearchResponse>(game, cb => Managers.Combo.InstantResearch(10003, 10004, 1, cb));
			Assert.True(Managers.Combo.IsComboInInventory(Managers.Combo.GetComboResult(10003, 10004)));
			Assert.Equal(50 - 30, Managers.Player.HardCurrency);
		}
	}
}
