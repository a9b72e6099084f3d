/*
 * Tests the store, energy and stamina recharges, in-app purchases, rewarded videos, item use, mail
 * and login bonuses against a seeded test server. Results are checked in the client managers and
 * in the server state, which State reads. They are also checked in the reward popup: Rewards waits
 * until it has dropped its rewards and shows a button row. Texts and Cards read that popup's
 * labels and card views. Each refusal is checked to leave client and server balances unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using Xunit;

public class StoreTests
{
	static int State(TestGame game, string part, string key)
	{
		// The nullable cast turns a missing value into 0, and the read happens under the lock the
		// tests take for direct server access.
		lock (game.Server.State) return (int?)game.Server.State[part][key] ?? 0;
	}

	/// <summary>The reward popup once it has dropped every reward and offers its buttons.</summary>
	static RewardPopup Rewards(TestGame game)
	{
		// Which container shows depends on the purchase: the buy-again row after a card pack, the
		// close row after a discounted box.
		return game.Shown<RewardPopup>(r => r.ContinueContainer.activeSelf || r.BuyContinueContainer.activeSelf || r.CloseContainer.activeSelf);
	}

	static IEnumerable<string> Texts(RewardPopup popup)
	{
		// Only labels inside the scroll content are read, in the order the rewards were placed
		// there.
		return popup.ScrollArea.contentContainer.GetComponentsInChildren<TextMeshPro>().Select(t => t.text);
	}

	static IEnumerable<int> Cards(RewardPopup popup)
	{
		return popup.GetComponentsInChildren<CardViewFull>().Select(c => c.cardID);
	}

	[Fact]
	public void StoreDataAndACardPackGiveCardsFromItsPool()
	{
		using (TestGame game = new TestGame())
		{
			// The gem price is changed on the server before Refresh loads it, so the pack costs 15
			// gems and 50 - 15 leaves the 35 checked below.
			lock (game.Server.State) game.Server.State["store_items"][0]["hc_cost"] = 15;
			game.Call<GetStoreDataResponse>(cb => Managers.Store.Refresh(cb));
			int cards = Managers.Deck.Inventory.Count;
			Assert.True(game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(1), "shop", cb)).Response.Result);

			RewardPopup shown = Rewards(game);
			Assert.True(shown.BuyContinueContainer.activeSelf);
			Assert.Equal(cards + 3, Managers.Deck.Inventory.Count);
			// The new inventory cards and the popup's cards are compared sorted, so their order
			// does not matter.
			Assert.Equal(Managers.Deck.Inventory.Skip(cards).Select(c => c.CardID).OrderBy(id => id), Cards(shown).OrderBy(id => id));
			Assert.Equal(35, Managers.Player.HardCurrency);
			Assert.Equal(35, State(game, "user_data", "tokens"));
			Assert.All(Managers.Deck.Inventory.Skip(cards), c => Assert.InRange(c.CardID, 10001, 10004));
			lock (game.Server.State) Assert.Equal(cards + 3, game.Server.State["user_units"].AsArray().Count);

			// The first purchase of item 5 unlocks commander 2002 at 0 XP, and the second adds 10
			// XP. At 150 gold each, 500 - 2 * 150 remain.
			foreach (int xp in new[] { 0, 10 })
			{
				Assert.True(game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(5), "shop", cb)).Response.Result);
				Assert.True(Managers.Deck.GetCommander(2002).IsUnlocked);
				Assert.Equal(xp, Managers.Deck.GetCommander(2002).XP);
			}
			Assert.Equal(500 - 2 * 150, Managers.Player.SoftCurrency);
		}
	}

	[Fact]
	public void ABoxAtItsDiscountAndABundle()
	{
		// Store item 2 gets a new combo, card 10005 made from 10001 and 10003. The pool popup must
		// list this combo, and the box's drop is checked to be one of those two cards.
		using (TestGame game = new TestGame(s => s["store_items"][1]["new_combos"] = new JsonArray(new JsonObject { ["card_id"] = 10005, ["cards"] = new JsonObject { ["card1"] = 10001, ["card2"] = 10003 } })))
		{
			game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(2).BoxDiscount, "Box Discount", cb));
			RewardPopup box = Rewards(game);
			Assert.True(box.CloseContainer.activeSelf);
			Assert.Equal(new[] { Managers.Deck.Inventory.Last().CardID }, Cards(box));
			Assert.Equal(1, Managers.Store.GetStoreItemByID(2).BoxProgress.Values.Sum());
			Managers.Popup.Load<CardpoolPopup>(null).Init(Managers.Store.GetStoreItemByID(2)).Show();
			// The pool popup loads its combo list after showing, so the test waits until the
			// loading marker is hidden.
			Assert.Equal(10005, game.Shown<CardpoolPopup>(p => !p.NewCombos.Loading.activeSelf).NewCombos.GetComponentInChildren<CardpoolItem>().CardSprite.cardID);
			Assert.Equal(400, Managers.Player.SoftCurrency);
			Assert.Contains(Managers.Deck.Inventory.Last().CardID, new[] { 10001, 10003 });

			game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(3), "shop", cb));
			RewardPopup bundle = Rewards(game);
			// The bundle's first three labels are checked in order.
			Assert.Equal(new[] { "+10", "+5", "+1" }, Texts(bundle).Take(3));
			Assert.Equal(new[] { 10004 }, Cards(bundle));
			Assert.Equal(100, Managers.Player.SoftCurrency);
			Assert.Equal(60, Managers.Player.HardCurrency);
			Assert.Equal(25, Managers.Player.SalvagePoints);
			Assert.Equal(2, Managers.Items.GetNumItem(2));
			Assert.Equal(10004, Managers.Deck.Inventory.Last().CardID);
		}
	}

	[Fact]
	public void RechargeEnergyAndStamina()
	{
		int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		using (TestGame game = new TestGame(s =>
		{
			s["user_data"]["energy"] = 7;
			s["user_data"]["stamina"] = 3;
			s["user_data"]["last_energy_update_time"] = now;
			s["user_data"]["last_stam_update_time"] = now - 300;
		}))
		{
			Managers.Store.RechargeEnergy();
			Assert.True(game.RunUntil(() => Managers.Player.Energy == 10));
			Managers.Store.RechargeStamina();
			Assert.True(game.RunUntil(() => Managers.Player.Stamina == 5));
			// Expected gems: 50 - 3 * 10 - 1 * 10 = 10, and the server's tokens agree.
			Assert.Equal(50 - 3 * 10 - 1 * 10, Managers.Player.HardCurrency);
			Assert.Equal(10, State(game, "user_data", "tokens"));
		}
	}

	[Fact]
	public void TooLittleCurrencyTheStoreRefusesAndThePlayerIsUnchanged()
	{
		// With 5 gems and 50 gold, the player can afford neither purchase below.
		using (TestGame game = new TestGame(s => s["user_data"]["tokens"] = 5))
		{
			lock (game.Server.State) game.Server.State["user_data"]["money"] = 50;
			int cards = Managers.Deck.Inventory.Count;
			Assert.False(game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(1), "shop", cb)).Response.Result);
			Assert.Equal("Not Enough Gems", game.Shown<CallToActionPopup>(p => true).Title.text);
			// The gem purchase is refused on the client with a prompt and never reaches the
			// server.
			Assert.DoesNotContain("buyStoreItem", game.Server.Calls);

			// The gold box reaches the server, which refuses it; balances, inventory and server
			// units stay as before.
			PurchasableItemResponse bought = game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(2).BoxDiscount, "Box Discount", cb));
			Assert.False(bought.Response.Result);
			Assert.Equal("Not enough gold.", bought.Response.ResultMessage);
			Assert.Equal(5, State(game, "user_data", "tokens"));
			Assert.Equal(50, State(game, "user_data", "money"));
			Assert.Equal(cards, Managers.Deck.Inventory.Count);
			lock (game.Server.State) Assert.Equal(cards, game.Server.State["user_units"].AsArray().Count);
		}
	}

	[Fact]
	public void AGooglePurchaseTheTestAllowsIsVerifiedAndCredited()
	{
		using (TestGame game = new TestGame())
		{
			// The switch lets the next Google purchase succeed. Its receipt is checked through
			// verifyPurchase and credits 100 gems, taking 50 to 150.
			GoogleIAB.TestNextPurchaseSucceeds = true;
			Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(4), "shop");

			Assert.True(game.RunUntil(() => Managers.Player.HardCurrency == 150));
			Assert.Equal(new[] { "+100" }, Texts(Rewards(game)));
			Assert.Equal(150, State(game, "user_data", "tokens"));
			Assert.Contains("verifyPurchase", game.Server.Calls);
		}
	}

	[Fact]
	public void StoresThatTakeNoPaymentRefuseAndThePlayerIsUnchanged()
	{
		List<string> failures = new List<string>();
		// The listener goes on the static Messenger before the game starts. It is removed in
		// finally so it stops collecting failures once this test ends, even if an assertion
		// throws.
		_MessengerCallbacks.Callback<string> onFailed = failures.Add;
		Messenger<string>.AddListener("IAP_PURCHASE_FAILED", onFailed);
		try
		{
			using (TestGame game = new TestGame())
			{
				PurchasableItemResponse google = game.Call<PurchasableItemResponse>(cb => Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(4), "shop", cb));
				Assert.False(google.Response.Result);

				// The Kong store is started with a KongJS object present, and item data is sent to
				// that object after the purchase.
				KongJSGameObject kongJS = new GameObject("KongJS").AddComponent<KongJSGameObject>();
				GameObject stores = new GameObject("Stores");
				IAPKongManager kong = stores.AddComponent<IAPKongManager>();
				kong.Startup();
				kong.Purchase("gems_100");
				kongJS.SendMessage("OnUserItems", "receipt,4");
				IAPAppleManager apple = stores.AddComponent<IAPAppleManager>();
				apple.Startup();
				apple.Purchase("gems_100");
				apple.Purchase("gems_100");
				Managers.Store.TestPromoPurchase();

				// Five failures are awaited from the purchases above, then sorted ordinally so the
				// check does not depend on their arrival order.
				Assert.True(game.RunUntil(() => failures.Count == 5));
				Assert.Equal(new[] { "Not initialized", "Purchase cancelled: the store stand-in takes no payment",
					"Test purchases are off.", "The purchase could not be verified.", "Too Soon." }, failures.OrderBy(f => f, StringComparer.Ordinal));
				Assert.Equal(50, Managers.Player.HardCurrency);
				Assert.Equal(50, State(game, "user_data", "tokens"));
			}
		}
		finally
		{
			Messenger<string>.RemoveListener("IAP_PURCHASE_FAILED", onFailed);
		}
	}

	[Fact]
	public void ARewardedVideoBoostsAndOpensAnAdCrate()
	{
		using (TestGame game = new TestGame())
		{
			// Each video needs an offer. TestOfferAd provides one, and CheckRewardedVideo then
			// reports it available.
			Supersonic.Agent.TestOfferAd();
			Managers.Supersonic.CheckRewardedVideo();
			Assert.True(Managers.Supersonic.rewardedVideoAvailability);
			bool closed = false;
			Managers.Supersonic.StartRewardVideo("Watch Ads Popup", SupersonicManager.SS_VIDEO_AD_BOOST, () => closed = true);
			// The boost video's close callback runs and the server's boost level becomes 1.
			// GetBoostLevel then loads that level into the player.
			Assert.True(game.RunUntil(() => closed && State(game, "user_data", "boost_level") == 1));
			game.Call<GetBoostLevelResponse>(cb => Managers.Player.GetBoostLevel(cb));
			Assert.Equal(1, Managers.Player.BoostLevel);

			Supersonic.Agent.TestOfferAd();
			// This video's close callback opens the ad-locked crate 30001, which pays 50 gold and
			// 2 gems.
			Managers.Supersonic.StartRewardVideo("Ad Crate Popup", SupersonicManager.SS_VIDEO_AD_CHEST, () => Managers.Items.UseAdLockedItem(30001));
			Assert.True(game.RunUntil(() => Managers.Items.GetNumItem(30001) == 0));
			Assert.Equal(new[] { "+50", "+2" }, Texts(Rewards(game)));
			Assert.Equal(550, Managers.Player.SoftCurrency);
			Assert.Equal(52, State(game, "user_data", "tokens"));
		}
	}

	[Fact]
	public void NoAdAvailableNothingPlaysAndTheCrateStaysLocked()
	{
		using (TestGame game = new TestGame())
		{
			Managers.Supersonic.CheckRewardedVideo();
			Assert.False(Managers.Supersonic.rewardedVideoAvailability);
			bool closed = false;
			Managers.Supersonic.StartRewardVideo("Ad Crate Popup", SupersonicManager.SS_VIDEO_AD_CHEST, () => closed = true);
			// Without a video, using the crate directly is refused: it stays in the inventory and
			// no ad boost is recorded.
			UseItemResponse used = game.Call<UseItemResponse>(cb => Managers.Items.UseItem(30001, 1, cb));

			Assert.False(used.Response.Result);
			Assert.False(closed);
			Assert.Equal(1, Managers.Items.GetNumItem(30001));
			Assert.DoesNotContain("recordAdBoost", game.Server.Calls);
		}
	}

	[Fact]
	public void UseAnItem()
	{
		using (TestGame game = new TestGame())
		{
			game.Call<UseItemResponse>(cb => Managers.Items.UseItem(2, 1, cb));
			Assert.Equal(new[] { "+100" }, Texts(Rewards(game)));
			Assert.Equal(0, Managers.Items.GetNumItem(2));
			Assert.Equal(600, Managers.Player.SoftCurrency);
			Assert.Equal(600, State(game, "user_data", "money"));
		}
	}

	[Fact]
	public void MailReadClaimedAndDeleted()
	{
		using (TestGame game = new TestGame())
		{
			// Mail is addressed by two numbers. Message 1 carries no reward, and message 2 carries
			// 100 gold, taking 500 to 600.
			game.Call<MailboxResponse>(cb => Managers.Mailbox.GetMailMessages(cb));
			Assert.Equal(2, Managers.Mailbox.GetAllMail().Count);
			game.Call<MailboxResponse>(cb => Managers.Mailbox.MarkMessageRead(1, 0, cb));
			Assert.Equal(ServiceMailData.STATUS_READ, Managers.Mailbox.GetMail(1, 0).Status);
			Assert.True(Managers.Mailbox.GetMail(1, 0).Reward.IsEmpty);

			MailboxRewardsResponse claimed = game.Call<MailboxRewardsResponse>(cb => Managers.Mailbox.ClaimMessageRewards(2, 0, cb));
			Assert.Equal(100, claimed.Rewards.SoftCurrency);
			Assert.Equal(600, Managers.Player.SoftCurrency);
			Assert.False(Managers.Mailbox.GetMail(2, 0).IsClaimable);

			game.Call<MailboxResponse>(cb => Managers.Mailbox.DeleteMessage(1, 0, cb));
			Assert.Null(Managers.Mailbox.GetMail(1, 0));
			// After message 1 is deleted, only one message remains on the server.
			lock (game.Server.State) Assert.Single(game.Server.State["user_mail"].AsArray());
		}
	}

	[Fact]
	public void AMessageAlreadyClaimedGivesNothing()
	{
		// The second mail entry is seeded as already claimed, so claiming message 2 is refused and
		// gold stays at 500.
		using (TestGame game = new TestGame(s => s["user_mail"][1]["status"] = ServiceMailData.STATUS_CLAIMED))
		{
			MailboxRewardsResponse claimed = game.Call<MailboxRewardsResponse>(cb => Managers.Mailbox.ClaimMessageRewards(2, 0, cb));
			Assert.False(claimed.Response.Result);
			Assert.Equal(500, Managers.Player.SoftCurrency);
			Assert.Equal(500, State(game, "user_data", "money"));
		}
	}

	[Fact]
	public void InitClaimsTheDaysWeeklyAndMonthlyLoginBonus()
	{
		// A reset time of 0 makes init claim the day's bonuses: both counters reach 1, the next
		// reset moves into the future, and 500 + 50 + 100 = 650 gold.
		using (TestGame game = new TestGame(s => s["daily_bonus_reset_time"] = 0))
		{
			Assert.Equal(1, Managers.LoginBonus.ClaimedWeeklyDailyReward);
			Assert.Equal(1, Managers.LoginBonus.ClaimedMonthlyDailyReward);
			Assert.Equal(1, Managers.LoginBonus.WeeklyLoginBonus.NumBonusesClaimed);
			Assert.True(Managers.LoginBonus.DailyBonusResetTime > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			Assert.Equal(650, Managers.Player.SoftCurrency);
			Assert.Equal(650, State(game, "user_data", "money"));

			// Each reward popup shows one bonus, +50 then +100, and OnContinue closes it so that
			// the next popup and then the daily rewards popup appear.
			Managers.LoginBonus.StartCoroutine(Managers.LoginBonus.ShowLoginBonus());
			foreach (string gold in new[] { "+50", "+100" })
			{
				RewardPopup shown = Rewards(game);
				Assert.Equal(new[] { gold }, Texts(shown));
				shown.OnContinue();
			}
			Assert.Equal("+50", game.Shown<DailyRewardsPopup>(p => p.MonthlyRewards[0].ClaimedCheck.activeSelf).MonthlyRewards[0].QuantityText.text);
		}
	}
}
