/*
 * Holds a player's profile as sent by the server and fills it from a JSONObject through Map. Both
 * constructors create the flag, level-reward and two dictionary members first, because Map writes
 * into those existing objects instead of replacing them. Map reads each scalar by key, hands the
 * "flags" and "level_rewards" sub-objects to their own mappers, and adds the "top_deck_skills" and
 * "cards_by_rarity" entries. Reads whose keys are absent take the fallback passed to the reader,
 * while the caps values keep what they held when "caps" is missing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceUserData : ServiceData
{
	public ServiceUserData() { Flags = new ServiceUserFlagData(); LevelReward = new ServiceLevelRewardData(); TopDeckSkills = new Dictionary<string, int>(); CardsByRarity = new Dictionary<int, int>(); }
    /// <summary>
    /// Initialises the nested members before calling Map, since Map writes into them; a null json
    /// leaves every value at its default.
    /// </summary>
    public ServiceUserData(JSONObject json) { Flags = new ServiceUserFlagData(); LevelReward = new ServiceLevelRewardData(); TopDeckSkills = new Dictionary<string, int>(); CardsByRarity = new Dictionary<int, int>(); Map(json); }

    #region Properties

    public int UserID { get; set; }
    public string Name { get; set; }
    public string UserKey { get; set; }
    public DateTime InstallDate { get; set; }
    public int Level { get; set; }
    public int ActiveDeckID { get; set; }
    public int DefenseDeckID { get; set; }

    public int LocationID { get; set; }
    public int LastUpdateTime { get; set; }

    public int HardCurrency { get; set; }
    public int SoftCurrency { get; set; }
    public int MaxSoftCurrency { get; set; }

    public int XP { get; set; }
    public int BaseXP { get; set; }
    public int NextXP { get; set; }
    public int Energy { get; set; }
    public int EnergyRechargeTime { get; set; }
    public int EnergyUpdateTime { get; set; }

    public int MaxEnergy { get; set; }
    public int Stamina { get; set; }
    public int MaxStamina { get; set; }
    public int StaminaRechargeTime { get; set; }
    public int LastStaminaTime { get; set; }

    public int SalvagePoints { get; set; }
    public int MaxSalvage { get; set; }
    public int MaxCards { get; set; }

    public int MaxResearchSlots { get; set; }

    public int ArenaRating { get; set; }
    public int ArenaLevel { get; set; }
    public int ArenaWins { get; set; }
    public int PvEWins { get; set; }

    public int DiscoveredCards { get; set; }
    public int DiscoveredCombos { get; set; }

    public bool UsingBattlefieldCombos { get; set; }

    public ServiceUserFlagData Flags { get; set; }
    public ServiceLevelRewardData LevelReward { get; set; }

    public Dictionary<string, int> TopDeckSkills { get; set; }

    public Dictionary<int, int> CardsByRarity { get; set; }

    public int BoostLevel { get; set; }
    public int BoostEndTime { get; set; }

    public bool LootBoostActive { get; set; }
    public int LootBoostEndTime { get; set; }

    public int ResearchAdAvailable { get; set; }

    #endregion

    public override void Map(JSONObject json)
    {
        // A null input returns before base.Map, leaving all values as they were.
        if(json == null) return; 
        base.Map(json);

        UserID = json.ToJSONInt("user_id");
        Name = json.ToJSONString("name", string.Empty);
        // DateTime.Parse on the time-only fallback "00:00:00" yields midnight of the current date;
        // a string it cannot parse throws FormatException.
        InstallDate = System.DateTime.Parse(json.ToJSONString("install_date", "00:00:00"));

        // Nested objects are mapped into the instances made by the constructor, so a missing key
        // keeps their earlier values.
        if(json.HasField("flags")) Flags.Map(json.GetField("flags"));
        if(json.HasField("level_rewards")) LevelReward.Map(json.GetField("level_rewards"));

        LocationID = json.ToJSONInt("location_id");
        LastUpdateTime = json.ToJSONInt("last_update_time");

        HardCurrency = json.ToJSONInt("tokens");
        SoftCurrency = json.ToJSONInt("money");
        MaxSoftCurrency = json.ToJSONInt("money_cap");

        Energy = json.ToJSONInt("energy");
        Stamina = json.ToJSONInt("stamina");
        MaxStamina = json.ToJSONInt("max_stamina");
        MaxEnergy = json.ToJSONInt("max_energy");

        // The recharge times fall back to 60 here and to 300 for stamina when their keys are
        // missing.
        EnergyRechargeTime = json.ToJSONInt("energy_recharge_time", 60);
        EnergyUpdateTime = json.ToJSONInt("last_energy_update_time");

        StaminaRechargeTime = json.ToJSONInt("stamina_recharge_time", 300);
        LastStaminaTime = json.ToJSONInt("last_stam_update_time");

        SalvagePoints = json.ToJSONInt("salvage");

        ActiveDeckID = json.ToJSONInt("active_deck");

        BaseXP = json.ToJSONInt("base_xp");
        NextXP = json.ToJSONInt("next_xp");
        XP = json.ToJSONInt("xp");
        Level = json.ToJSONInt("level", 1);

        // Without a "caps" object MaxSalvage and MaxCards are not touched, so a fresh instance
        // keeps 0; the 150 and 50 fallbacks apply only when "caps" exists but lacks the key.
        if(json.HasField("caps"))
        {
            JSONObject jsonCaps = json.GetField("caps");

            MaxSalvage = jsonCaps.ToJSONInt("max_salvage", 150);
            MaxCards = jsonCaps.ToJSONInt("max_cards", 50);
        }

        MaxResearchSlots = json.ToJSONInt("max_research_slots");

        ArenaRating = json.ToJSONInt("pvp_rating");
        ArenaLevel = json.ToJSONInt("pvp_level", 1);
        ArenaWins = json.ToJSONInt("pvp_wins");
        PvEWins = json.ToJSONInt("num_missions_won");

        DiscoveredCards = json.ToJSONInt("discovered_cards");
        DiscoveredCombos = json.ToJSONInt("discovered_combos");

        // Any positive value turns the flag on: 2 gives true, while 0 or -1 gives false.
        UsingBattlefieldCombos = json.ToJSONInt("battlefield_combos") > 0;

        BoostLevel = json.ToJSONInt("boost_level");
        BoostEndTime = json.ToJSONInt("boost_end_time");

        LootBoostActive = json.ToJSONBool("loot_booster_active", false);
        LootBoostEndTime = json.ToJSONInt("loot_booster_end_time");

        ResearchAdAvailable = json.ToJSONInt("research_ad_available");

        // Entries are added to the existing dictionary, so a key already present, as when Map runs
        // twice on one instance, makes Dictionary.Add throw ArgumentException.
        if(json.HasField("top_deck_skills"))
            foreach (var item in json.GetField("top_deck_skills").list)
                TopDeckSkills.Add(item.Key, item.OwnToJSONInt());

        if(json.HasField("cards_by_rarity"))
            foreach (var item in json.GetField("cards_by_rarity").list)
            {
                int rarity = 0;
                // Only numeric keys are kept: "3" becomes rarity 3, while a key such as "rare"
                // fails TryParse and is skipped.
                if(int.TryParse(item.Key, out rarity)) CardsByRarity.Add(rarity, item.OwnToJSONInt());
            }
    }
}
