/*
 * Drives the guild, guild war and guild siege managers end to end through TestGame against the
 * local server. Each test can seed the server's JSON state before boot, edit it under lock between
 * calls, and read it back. game.Call runs frames until the manager's callback receives the reply,
 * so every step sees the state the previous step left. The tests cover what leaders, officers and
 * members may do, playing without a guild, and fights that are refused when no event is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class GuildsTests
{
	/// <summary>
	/// Seed for a player with no guild: the player's faction_id is set to 0.
	/// </summary>
	static readonly Action<JsonObject> NoGuild = s => s["faction"] = new JsonObject { ["faction_id"] = 0 };

	/// <summary>Adds a running siege event whose opt-in and preparation end that many seconds from now.</summary>
	static Action<JsonObject> Siege(long optIn, long prep, long end = 7200)
	{
		// Times are fixed when Siege is called, which is before boot. Siege(3600, 3600) therefore
		// keeps opt-in and preparation open for about an hour. The event started two hours
		// earlier, and it ends an hour after tracking ends.
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// Type 9 is the value the tests later match with e["type"] == 9 when they move this
		// event's deadlines.
		return s => s["active_events"].AsArray().Add(new JsonObject { ["id"] = 901, ["type"] = 9, ["name"] = "Guild Siege", ["start_time"] = now - 7200,
			["opt_in_end_time"] = now + optIn, ["matchmaking_end_time"] = now + optIn, ["prep_end_time"] = now + prep, ["tracking_end_time"] = now + end, ["end_time"] = now + end + 3600 });
	}

	static T Read<T>(TestGame game, Func<JsonObject, T> read)
	{
		// Reads take the lock on the server's state object, as the tests' own edits do.
		lock (game.Server.State) return read(game.Server.State);
	}

	static bool Ok(GameServiceResponse response)
	{
		// True when the server accepted the request. A refused call still reaches the callback,
		// with this value false.
		return response.Response.Result;
	}

	static int Role(int userId)
	{
		// A kicked member gives null from GetMember, so Role must only be asked for current
		// members.
		return Managers.Guild.GetMember(userId).Role;
	}

	[Fact]
	public void TheLeaderRunsTheGuild()
	{
		using (TestGame game = new TestGame())
		{
			// The default server state makes the player leader of a four-member guild, as the
			// counts below show.
			Assert.True(Managers.Guild.PlayerIsLeader);
			Assert.True(Ok(game.Call<UpdateGuildResponse>(cb => Managers.Guild.UpdateGuild(cb))));
			// SetGuildSettings is an iterator, so it sends nothing until StartCoroutine runs it.
			game.Call<SetGuildSettingsResponse>(cb => Managers.Guild.StartCoroutine(Managers.Guild.SetGuildSettings("Vanguard", 1, 2, "Welcome!", 2, cb)));
			Assert.Equal(("Welcome!", 1, 2), (Managers.Guild.Guild.Message, Managers.Guild.Guild.RecruitmentStatus, Managers.Guild.Guild.Icon));

			game.Call<PromoteGuildMemberResponse>(cb => Managers.Guild.PromoteMember(1003, cb));
			game.Call<DemoteGuildMemberResponse>(cb => Managers.Guild.DemoteMember(1002, cb));
			game.Call<KickGuildMemberResponse>(cb => Managers.Guild.KickMember(1004, cb));
			// Promotion gives role 5 and demotion role 0, and the kick drops the member count from
			// 4 to 3.
			Assert.Equal((5, 0, 3), (Role(1003), Role(1002), Managers.Guild.Guild.MemberCount));
			Assert.Null(Managers.Guild.GetMember(1004));

			game.Call<SendGuildInviteResponse>(cb => Managers.Guild.SendInvite(1005, cb));
			game.Call<SendGuildInviteResponse>(cb => Managers.Guild.SendInvite(1006, cb));
			game.Call<RevokeGuildInviteResponse>(cb => Managers.Guild.RevokeInvite(1005, cb));
			// Revoking one of the two invites leaves only 1006.
			Assert.Equal(1006, Managers.Guild.Guild.Invites.Single().UserID);
			game.Call<RevokeAllGuildInvitesResponse>(cb => Managers.Guild.RevokeAllInvites(cb));
			Assert.Empty(Managers.Guild.Guild.Invites);

			game.Call<AssignGuildLeaderResponse>(cb => Managers.Guild.AssignGuildLeader(1003, cb));
			// Handing over leadership leaves the player an officer rather than a plain member.
			Assert.True(Managers.Guild.PlayerIsOfficer);
			Assert.Equal(1003, Managers.Guild.Guild.LeaderID);
			GetGuildFeedResponse feed = game.Call<GetGuildFeedResponse>(cb => Managers.Guild.StartCoroutine(Managers.Guild.GetGuildFeed(cb)));
			Assert.Equal(new[] { 4, 5, 2, 4 }, feed.Feed.Select(a => a.Type));
			// The server records the new leader with member_role 10.
			Assert.Equal(10, Read(game, s => (int)s["faction"]["members"].AsArray().Single(m => (int)m["user_id"] == 1003)["member_role"]));
		}
	}

	[Fact]
	public void APlayerWithoutAGuildFindsJoinsLeavesAndCreatesOne()
	{
		using (TestGame game = new TestGame(NoGuild))
		{
			// The NoGuild seed lets recruiting, search, top-guild and guild-info lookups run from
			// outside any guild.
			Assert.False(Managers.Guild.PlayerHasGuild);
			Assert.Equal(new[] { "Iron Tide", "Open Road" }, game.Call<GetGuildsResponse>(cb => Managers.Guild.GetRecruitingGuilds(cb)).Guilds.Select(g => g.Name));
			Assert.Equal("Open Road", game.Call<GetGuildsResponse>(cb => Managers.Guild.SearchGuilds("road", cb)).Guilds.Single().Name);
			Assert.Equal("Red Fang", game.Call<GetGuildsResponse>(cb => Managers.Guild.GetTopGuilds(cb)).Guilds.First().Name);
			Assert.Equal("Rook", game.Call<GetGuildInfoResponse>(cb => Managers.Guild.GetGuildInfo(3, cb)).Guild.Members.Single().Name);

			game.Call<RejectGuildInviteResponse>(cb => Managers.Guild.RejectInvite(4, cb));
			game.Call<AcceptGuildInviteResponse>(cb => Managers.Guild.AcceptInvite(3, cb));
			// After the player rejects guild 4's invite and accepts guild 3's, no invites remain.
			Assert.Empty(Managers.Guild.Invites);
			// Joining by invite makes the player a plain member, role 0.
			Assert.Equal(("Iron Tide", 0), (Managers.Guild.Guild.Name, Managers.Guild.PlayerMemberData.Role));

			game.Call<LeaveGuildResponse>(cb => Managers.Guild.LeaveGuild(cb));
			Assert.False(Managers.Guild.PlayerHasGuild);
			// An invite for user 1001 is written straight into guild 3's server entry before
			// JoinGuild(3); guild 2 below is joined with no invite.
			lock (game.Server.State) game.Server.State["guild_list"].AsArray().Single(g => (int)g["faction_id"] == 3)["invites"].AsArray().Add(new JsonObject { ["user_id"] = 1001 });
			Assert.True(Ok(game.Call<JoinGuildResponse>(cb => Managers.Guild.JoinGuild(3, cb))));
			Assert.Equal("Iron Tide", Managers.Guild.Guild.Name);
			game.Call<LeaveGuildResponse>(cb => Managers.Guild.LeaveGuild(cb));
			game.Call<JoinGuildResponse>(cb => Managers.Guild.JoinGuild(2, cb));
			// Joining guild 2 brings its member count to 2.
			Assert.Equal(2, Managers.Guild.Guild.MemberCount);
			game.Call<LeaveGuildResponse>(cb => Managers.Guild.LeaveGuild(cb));

			game.Call<CreateGuildResponse>(cb => Managers.Guild.StartCoroutine(Managers.Guild.CreateGuild("New Dawn", cb)));
			// Creating a guild makes the player its leader and leaves soft currency at 400.
			Assert.Equal(("New Dawn", true, 400), (Managers.Guild.Guild.Name, Managers.Guild.PlayerIsLeader, Managers.Player.SoftCurrency));
			Assert.Equal(("New Dawn", "2 3 4"), Read(game, s => ((string)s["faction"]["name"], string.Join(" ", s["guild_list"].AsArray().Select(g => g["faction_id"]).OrderBy(i => (int)i)))));

			// The token the client keeps must equal both the reply's token and the server's
			// character_token.
			string token = game.Call<GetNewCharacterTokenResponse>(cb => Managers.Guild.GetNewCharacterToken(cb)).CharacterToken;
			Assert.Equal(Read(game, s => (string)s["character_token"]), token);
			Assert.Equal(token, Managers.Guild.CharacterToken);
		}
	}

	[Fact]
	public void GuildWarStatusFightRankingsAndHistory()
	{
		using (TestGame game = new TestGame())
		{
			// The default state has a guild war running against Red Fang, with 3 energy.
			game.Call<GetGuildWarStatusResponse>(cb => Managers.GuildWar.GetGuildWarStatus(cb));
			Assert.Equal(("Red Fang", 3), (Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.OpponentGuildName, Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy));

			// A war fight opens a guild war battle against Vex and spends one energy, 3 to 2, on
			// both the client and the server.
			Assert.True(Ok(game.Call<FightGuildWarResponse>(cb => Managers.GuildWar.FightGuildWar(cb))));
			Assert.Equal((ServiceCombatData.BATTLE_GUILD_WAR, "Vex"), (Managers.Combat.CombatData.BattleType, Managers.Combat.CombatData.EnemyName));
			Assert.Equal(2, Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy);
			Assert.Equal(2, Read(game, s => (long)s["guild_war_event_data"]["energy"]["current_value"]));
			// Skipping play wins the battle, giving 1 personal point and 1 guild point.
			Assert.Equal((true, 1, 1), (game.Call<PlayCardResponse>(cb => Managers.Combat.SkipPlayCard(cb)).BattleData.IsWinner, Managers.GuildWar.CurrentGuildWar.GuildWarData.PersonalPoints, Managers.GuildWar.CurrentGuildWar.Points));
			GetRankingsResponse players = game.Call<GetRankingsResponse>(cb => Managers.Events.GetEventRankings(Managers.GuildWar.CurrentGuildWar.EventID, cb));
			Assert.Equal(new[] { ("Ada", "3"), ("Vex", "2"), ("Player", "1") }, players.Rankings.Select(r => (r.Name, r.Stat)));

			// Raising the second leader's rating to 4 puts Player first in the guild's own match
			// ranking, so that list is ordered by rating.
			lock (game.Server.State) game.Server.State["guild_war_current_match"]["us_leaders"][1]["rating"] = 4;
			GetRankingsResponse own = game.Call<GetRankingsResponse>(cb => Managers.GuildWar.GetCurrentMatchRankings(false, cb));
			Assert.Equal(("Vanguard", "Player", "4"), (own.Name, own.Rankings[0].Name, own.Rankings[0].Stat));
			// Passing true gives the opponent side's rankings, here only Vex.
			Assert.Equal("Vex", game.Call<GetRankingsResponse>(cb => Managers.GuildWar.GetCurrentMatchRankings(true, cb)).Rankings.Single().Name);
			Assert.Equal("Open Road", game.Call<GetRankingsResponse>(cb => Managers.GuildWar.GetGuildWarHistory(cb)).Rankings.Single().Name);
			Assert.Equal(new[] { "Vanguard", "Red Fang", "Open Road", "Iron Tide" }, game.Call<GetRankingsResponse>(cb => Managers.GuildWar.GetGuildEventRankings(cb)).Rankings.Select(r => r.Name));
		}
	}

	[Fact]
	public void GuildSiegeJoinIslandsDefenseHistoryRankingsAndFight()
	{
		using (TestGame game = new TestGame(Siege(3600, 3600)))
		{
			// The opt-in window is still open, so the phase is OptIn.
			Assert.Equal(TSiegePhase.OptIn, Managers.GuildSiege.GetSiegePhase());
			game.Call<GameServiceResponse>(cb => Managers.GuildSiege.JoinGuildSiege(cb));
			// Joining fills the siege status with 5 locations.
			Assert.Equal(5, Managers.GuildSiege.SiegeStatus.Locations.Count);

			// The server later reports 16 as the first location's location_id.
			game.Call<GameServiceResponse>(cb => Managers.GuildSiege.SelectGuildSiegeLocation(new List<int> { 1 }, new List<int> { 16 }, cb));
			// Posting the player to location 2 makes them the lone defender of Locations[1].
			game.Call<GameServiceResponse>(cb => Managers.GuildSiege.SelectUserGuildSiegeLocation(2, cb));
			game.Call<GameServiceResponse>(cb => Managers.GuildSiege.SetGuildSiegeDefenseDeck(1, cb));
			Assert.True(Ok(game.Call<GameServiceResponse>(cb => Managers.GuildSiege.GetGuildSiegeStatus(cb))));
			ServiceSiegeStatusData siege = Managers.GuildSiege.SiegeStatus;
			// The defender's commander id 2001 and the chosen deck 1 come back on the next status
			// fetch.
			Assert.Equal(("Ember Isle", 1001, 2001, 1), (siege.Locations[0].Island.Name, siege.Locations[1].Defenders.Single().UserID, siege.Locations[1].Defenders.Single().CommanderID, siege.DefenseDeckID));

			game.Call<GameServiceResponse>(cb => Managers.GuildSiege.GetGuildSiegeHistory(cb));
			Assert.Equal("Open Road", Managers.GuildSiege.SiegeHistory.Single().OpponentGuildName);
			Assert.Equal(4, game.Call<GetRankingsResponse>(cb => Managers.GuildSiege.GetGuildSiegeCurrentMatchRankings(false, cb)).Rankings.Count);
			Assert.Equal("Vex", game.Call<GetRankingsResponse>(cb => Managers.GuildSiege.GetGuildSiegeCurrentMatchRankings(true, cb)).Rankings.Single().Name);
			Assert.Equal(2, game.Call<GetRankingsResponse>(cb => Managers.GuildSiege.GetGlobalGuildSiegeRankings(cb)).Rankings.Count);

			// Setting the opt-in and preparation end times one second in the past closes
			// preparation, so the fight can go ahead.
			lock (game.Server.State)
				foreach (string key in new[] { "opt_in_end_time", "prep_end_time" })
					game.Server.State["active_events"].AsArray().Single(e => (int)e["type"] == 9)[key] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
			game.Call<GameServiceResponse>(cb => Managers.GuildSiege.FightGuildSiege(1, cb));
			// The fight raises NumAttacks to 2 on both the client and the server.
			Assert.Equal((ServiceCombatData.BATTLE_GUILD_SIEGE, "Vex", 2), (Managers.Combat.CombatData.BattleType, Managers.Combat.CombatData.EnemyName, Managers.GuildSiege.SiegeStatus.NumAttacks));
			Assert.Equal((2L, 1001L, 16L), Read(game, s => ((long)s["guild_siege_status"]["num_attacks"], (long)s["guild_siege_status"]["locations"][1]["users"][0]["user_id"], (long)s["guild_siege_status"]["locations"][0]["location_id"])));
			// Winning earns the guild 1 point. The player then tops the current match ranking with
			// rank 1 and stat "1".
			Assert.Equal((true, 1), (game.Call<PlayCardResponse>(cb => Managers.Combat.SkipPlayCard(cb)).BattleData.IsWinner, Managers.GuildSiege.SiegeStatus.Points));
			ServiceRankLeaderboardData first = game.Call<GetRankingsResponse>(cb => Managers.GuildSiege.GetGuildSiegeCurrentMatchRankings(false, cb)).Rankings[0];
			Assert.Equal((1001, 1, "1"), (first.UserId, first.Rank, first.Stat));
		}
	}

	[Fact]
	public void AMembersRoleDecidesWhatTheyMayDo()
	{
		using (TestGame game = new TestGame(Siege(3600, 3600)))
		{
			// The leader's LeaveGuild is refused.
			Assert.False(Ok(game.Call<LeaveGuildResponse>(cb => Managers.Guild.LeaveGuild(cb))));
			// After handing leadership to 1002, the player is an officer.
			game.Call<AssignGuildLeaderResponse>(cb => Managers.Guild.AssignGuildLeader(1002, cb));

			// An officer may promote a member but may not demote an officer, kick the leader or
			// change settings. The roles and name asserted below show that the refused calls
			// changed nothing.
			Assert.True(Ok(game.Call<PromoteGuildMemberResponse>(cb => Managers.Guild.PromoteMember(1003, cb))));
			Assert.False(Ok(game.Call<DemoteGuildMemberResponse>(cb => Managers.Guild.DemoteMember(1003, cb))));
			Assert.False(Ok(game.Call<KickGuildMemberResponse>(cb => Managers.Guild.KickMember(1002, cb))));
			Assert.False(Ok(game.Call<SetGuildSettingsResponse>(cb => Managers.Guild.StartCoroutine(Managers.Guild.SetGuildSettings("Mine", 0, 0, "", 1, cb)))));
			Assert.Equal((5, 10, "Vanguard"), (Role(1003), Role(1002), Managers.Guild.Guild.Name));

			// members[0] is the player's entry, so setting it to role 0 and refreshing makes the
			// player a plain member.
			lock (game.Server.State) game.Server.State["faction"]["members"][0]["member_role"] = 0;
			game.Call<UpdateGuildResponse>(cb => Managers.Guild.UpdateGuild(cb));
			Assert.False(Managers.Guild.PlayerIsOfficer);
			Assert.False(Ok(game.Call<SendGuildInviteResponse>(cb => Managers.Guild.SendInvite(1005, cb))));
			Assert.False(Ok(game.Call<KickGuildMemberResponse>(cb => Managers.Guild.KickMember(1004, cb))));
			// A plain member may not invite, kick or sign up for the siege; the guild size and the
			// siege locations stay as they were.
			Assert.False(Ok(game.Call<GameServiceResponse>(cb => Managers.GuildSiege.JoinGuildSiege(cb))));
			Assert.Equal(4, Managers.Guild.Guild.MemberCount);
			Assert.Empty(Read(game, s => s["guild_siege_status"]["locations"].AsArray()));
		}
	}

	[Fact]
	public void WithoutAGuildTheGuildCallsAreRefused()
	{
		using (TestGame game = new TestGame(NoGuild))
		{
			// Without a guild, the feed, leave and join calls are all refused, and the refused
			// join leaves the player still guildless.
			Assert.False(Ok(game.Call<GetGuildFeedResponse>(cb => Managers.Guild.StartCoroutine(Managers.Guild.GetGuildFeed(cb)))));
			Assert.False(Ok(game.Call<LeaveGuildResponse>(cb => Managers.Guild.LeaveGuild(cb))));
			Assert.False(Ok(game.Call<JoinGuildResponse>(cb => Managers.Guild.JoinGuild(4, cb))));
			Assert.False(Managers.Guild.PlayerHasGuild);
		}
	}

	[Fact]
	public void AWarOrSiegeNotRunningRefusesTheFight()
	{
		// Delegate + combines both seeds, which run in order: a siege whose every deadline has
		// passed, and guild_war_active set to false.
		using (TestGame game = new TestGame(Siege(-7200, -7200, -60) + (s => s["guild_war_active"] = false)))
		{
			game.Call<GetGuildWarStatusResponse>(cb => Managers.GuildWar.GetGuildWarStatus(cb));
			// With no war active, the client holds no current war, and the war fight is refused.
			Assert.Null(Managers.GuildWar.CurrentGuildWar);
			Assert.False(Ok(game.Call<FightGuildWarResponse>(cb => Managers.GuildWar.FightGuildWar(cb))));
			Assert.Equal(TSiegePhase.Ended, Managers.GuildSiege.GetSiegePhase());
			Assert.False(Ok(game.Call<GameServiceResponse>(cb => Managers.GuildSiege.JoinGuildSiege(cb))));
			Assert.False(Ok(game.Call<GameServiceResponse>(cb => Managers.GuildSiege.FightGuildSiege(1, cb))));
			// Neither refused fight creates combat data, and the war energy on the server stays at
			// 3.
			Assert.Null(Managers.Combat.CombatData);
			Assert.Equal(3, Read(game, s => (long)s["guild_war_event_data"]["energy"]["current_value"]));
		}
	}
}
