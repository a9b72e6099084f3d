/*
 * Holds one battle as sent by the server and builds it from JSON through Map, which the JSON
 * constructor calls after the default constructor has created the base lists. Map reads the header
 * fields, both decks, turns, card map, outcome, rewards, combos and battleground effects from the
 * top level and kv_store. Only when a state_data block is present does it overlay the resume
 * state: per-side health, field, hand, deck counts and card statuses, which it also pushes into
 * matching CardMap entries. PlayerIsAttacker compares HostID with the current user to choose which
 * side's values become the player's and the enemy's.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;


public class ServiceCombatData : ServiceData
{

    /// <summary>
    /// Named battle kinds; Map stores kv_store's battle_type into BattleType as a plain int.
    /// </summary>
    public const int BATTLE_MISSION    = 1;
	public const int BATTLE_RAID       = 4;
    public const int BATTLE_HUNTING    = 5;
    public const int BATTLE_REVENGE    = 6;
    public const int BATTLE_GAUNTLET   = 7;
    public const int BATTLE_PRACTICE   = 8;
    public const int BATTLE_CHALLENGE  = 9;
    public const int BATTLE_GUILD_WAR  = 10;
    public const int BATTLE_GUILD_SIEGE = 11;

	public long BattleID;
	public int BoardID;
	public int HostID;
	public bool HostIsAttacker;
	public int AttackCommanderID;
    public int AttackCommanderLevel;
    /// <summary>
    /// Filled from attack_deck, then replaced by state_data's attacker_deck units when a resume
    /// block carries one.
    /// </summary>
    public List<ServiceCombatCardMapData> AttackDeck;
    public int DefendCommanderID;
    public int DefendCommanderLevel;
    public List<ServiceCombatCardMapData> DefendDeck;
	/// <summary>
	/// Opponent's deck size; on resume it is overwritten with the opposing side's computed deck
	/// count.
	/// </summary>
	public int EnemySize;
    public int EnemyID;
	public string EnemyName;
    public string EnemyGuildName;
    public int EnemyGuildIcon;
    public int EnemyMaxHealth;
    public int PlayerMaxHealth;
	public int MissionID;
	public List<ServiceCombatTurnData> Turns;
	public List<ServiceCombatCardMapData> CardMap;
	public string EndTime;
	public bool IsWinner;
	public bool IsLoser;
    public bool HasOutcome;
    public bool HasRewards;
    public int TerrainBundleID;
    public string TerrainImage;
    public string BackgroundImage;
    public string SkyImage;
	public List<ServiceRewardData> Rewards;
	public List<ServiceComboCardData> AvailableCombos;
    public List<ServiceComboCardData> AvailableHandCombos;
    public int BattleType;
    public List<int> AttackerFieldUIDs;
    public List<int> DefenderFieldUIDs;
    public Dictionary<string,string> AttackerFieldOrder;
    public Dictionary<string, string> DefenderFieldOrder;
    public List<int> AttackerHand;
    public List<int> DefenderHand;
    public int AttackerHealth;
    public int AttackerMaxHealth;
    /// <summary>
    /// Starts from attacker_deck_count, takes the deck list's length when that is 0, and on resume
    /// is reduced by drawn minus hand.
    /// </summary>
    public int AttackerDeckSize;
    public int DefenderHealth;
    public int DefenderMaxHealth;
    public int DefenderDeckSize;
    /// <summary>
    /// One inner list per unit in attacker_state.units, in that order; stays null when no
    /// state_data arrives.
    /// </summary>
    public List<List<ServiceCombatStatusData>> AttackerCardStatuses; //for resume
    public List<List<ServiceCombatStatusData>> DefenderCardStatuses; //for resume
    /// <summary>
    /// Index into Turns; stays 0 unless state_data is mapped, where it becomes Turns.Count - 2.
    /// </summary>
    public int resumeTurn = 0;
    public List<int> AutoplayCardIds;
    public List<ServiceCardLevelUpData> CardLevelUpData;
	public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects;
    public bool HeroSquadBonusActive;

	/// <summary>
	/// Only these lists exist before Map runs; combos, hands, field lists and field orders stay
	/// null until Map fills them.
	/// </summary>
	public ServiceCombatData() : base()
	{
		Turns = new List<ServiceCombatTurnData>();
        AttackDeck = new List<ServiceCombatCardMapData>();
        DefendDeck = new List<ServiceCombatCardMapData>();
		CardMap = new List<ServiceCombatCardMapData>();
		Rewards = new List<ServiceRewardData>();
		BattlegroundEffects = new List<ServiceCombatBattlegroundEffectData>();
	}

	public ServiceCombatData(JSONObject json) : this()
	{
		Map(json);
	}

    /// <summary>
    /// MissionID comes from kv_store's extra_battle_id; 0 counts as PVP, while a negative value is
    /// neither PVP nor MissionExists.
    /// </summary>
    public bool IsPVP
    {
        get { return MissionID == 0; }
    }


	public bool PlayerIsAttacker
	{
		// True when the host attacks and is this user, or when the host defends and this user is
		// not the host; HostIsAttacker false, HostID 7 and UserID 9 give true.
		get { return (HostIsAttacker && HostID == Managers.Player.UserID) || (!HostIsAttacker && HostID != Managers.Player.UserID); }
	}


	override public void Map(JSONObject json)
	{
		base.Map(json);
        UnityEngine.Debug.LogWarning("parsing combat data: " + json.ToString());
		BattleID = JSONUtils.ToJSONLong(json, "battle_id");
		HostID = JSONUtils.ToJSONInt(json, "host_id");
		HostIsAttacker = JSONUtils.ToJSONBool(json, "host_is_attacker");
        AttackCommanderID = JSONUtils.ToJSONInt(json, "attack_commander");
        // Commander level falls back to 1.
        AttackCommanderLevel = JSONUtils.ToJSONInt(json, "attack_commander_level", 1);
        AttackerDeckSize = JSONUtils.ToJSONInt(json, "attacker_deck_count");
        if (json.HasField("attack_deck"))
        {
            AttackDeck = json.ToJSONList<ServiceCombatCardMapData>("attack_deck");
            // A deck count of 0 is replaced by the listed deck's length, so 0 from the server and
            // a 12-card list give 12.
            if(AttackerDeckSize == 0)
                AttackerDeckSize = AttackDeck.Count;
        }
        else
        {
            AttackDeck = new List<ServiceCombatCardMapData>();
        }
        DefenderDeckSize = JSONUtils.ToJSONInt(json, "defender_deck_count");
        if (json.HasField("defend_deck"))
        {
            DefendDeck = json.ToJSONList<ServiceCombatCardMapData>("defend_deck");
            if (DefenderDeckSize == 0)
                DefenderDeckSize = DefendDeck.Count;
        }
        else
        {
            DefendDeck = new List<ServiceCombatCardMapData>();
        }
        DefendCommanderID = JSONUtils.ToJSONInt(json, "defend_commander");
        DefendCommanderLevel = JSONUtils.ToJSONInt(json, "defend_commander_level", 1);
        EnemySize = JSONUtils.ToJSONInt(json, "enemy_size");
        EnemyName = JSONUtils.ToJSONString(json, "enemy_name");
        EnemyGuildName = JSONUtils.ToJSONString(json, "enemy_guild_name");
        EnemyGuildIcon = JSONUtils.ToJSONInt(json, "enemy_guild_icon");
        EnemyID = JSONUtils.ToJSONInt(json, "enemy_id");
        PlayerMaxHealth = JSONUtils.ToJSONInt(json, "player_maxhealth");
        EnemyMaxHealth = JSONUtils.ToJSONInt(json, "enemy_maxhealth");
        // backgrounds / terrain images
        TerrainImage = JSONUtils.ToJSONString(json.GetField("kv_store"), "terrain");
        TerrainBundleID = JSONUtils.ToJSONInt(json.GetField("kv_store"), "asset_bundle");
        BackgroundImage = JSONUtils.ToJSONString(json.GetField("kv_store"), "background");
        SkyImage = JSONUtils.ToJSONString(json.GetField("kv_store"), "sky");
        // auto-play cards
        AutoplayCardIds = JSONUtils.ToJSONIntList(json, "auto_play");
        HeroSquadBonusActive = JSONUtils.ToJSONBool(json.GetField("kv_store"), "hero_squad_active");
		Turns = json.ToJSONList<ServiceCombatTurnData>("turn");
		CardMap = json.ToJSONList<ServiceCombatCardMapData>("card_map");
		// Only a present winner key sets an outcome; IsLoser is always its opposite, and the same
		// flags are copied onto the last turn, whose HasOutcome then becomes true.
		if(json.HasField("winner"))
		{
			HasOutcome = true;
			IsWinner = JSONUtils.ToJSONBool(json, "winner");
			IsLoser = !IsWinner;
			if(Turns.Count > 0)
			{
				Turns[Turns.Count - 1].OutcomeWin = IsWinner;
				Turns[Turns.Count - 1].OutcomeLoss = IsLoser;
			}
		}
		// HasRewards follows key presence, not list size, so an empty rewards array still sets it.
		if(json.HasField("rewards"))
		{
            HasRewards = true;
			Rewards = json.ToJSONList<ServiceRewardData>("rewards");
		}
		else
		{
            HasRewards = false;
			Rewards = new List<ServiceRewardData>();
		}
        AvailableCombos = json.ToJSONList<ServiceComboCardData>("available_combo_data");
        AvailableHandCombos = json.ToJSONList<ServiceComboCardData>("available_hand_combo_data");
		BoardID = JSONUtils.ToJSONInt(json.GetField("kv_store"), "board_id");
		MissionID = JSONUtils.ToJSONInt(json.GetField("kv_store"), "extra_battle_id");
        BattleType = JSONUtils.ToJSONInt(json.GetField("kv_store"), "battle_type");
		BattlegroundEffects = json.ToJSONList<ServiceCombatBattlegroundEffectData>("battleground_effects");
        // Effects are concatenated in this order: shared ones first, then the defender's, then the
        // attacker's.
        BattlegroundEffects.AddRange(json.ToJSONList<ServiceCombatBattlegroundEffectData>("defender_battleground_effects"));
        BattlegroundEffects.AddRange(json.ToJSONList<ServiceCombatBattlegroundEffectData>("attacker_battleground_effects"));

        // The resume overlay runs only with state_data and overrides several values read above.
        if (json.HasField("state_data"))
        {
            JSONObject attackerState = json.GetField("state_data").GetField("attacker_state");
            AttackerFieldUIDs = JSONUtils.ToJSONIntList( attackerState, "field" );
            AttackerHealth = JSONUtils.ToJSONInt(attackerState, "health");
            AttackerMaxHealth = JSONUtils.ToJSONInt(attackerState, "max_health");
            // hidden_field_order is kept as a string-to-string dictionary.
            AttackerFieldOrder = attackerState.GetField("hidden_field_order").ToDictionary();
            if (json.GetField("state_data").HasField("attacker_deck"))
            {
                // A state_data deck replaces the top-level list; AttackerDeckSize takes its length
                // only if it is still 0 here.
                AttackDeck = json.GetField("state_data").GetField("attacker_deck").ToJSONList<ServiceCombatCardMapData>("units");
                if (AttackerDeckSize == 0)
                    AttackerDeckSize = AttackDeck.Count;
            }
            AttackerHand = JSONUtils.ToJSONIntList(attackerState, "hand");
            // Hand and drawn sizes are counted from their dictionary form, with 0 when
            // ToDictionary returns null.
            int attackerHand = attackerState.GetField("hand").ToDictionary() != null ? attackerState.GetField("hand").ToDictionary().Count : 0;
            int attackerDrawn = attackerState.GetField("drawn").ToDictionary() != null ? attackerState.GetField("drawn").ToDictionary().Count : 0;
            // The deck size drops by cards drawn minus cards still in hand: a count of 20 with 5
            // drawn and 3 in hand becomes 20 - (5 - 3) = 18.
            AttackerDeckSize -= attackerDrawn - attackerHand;
            List<ServiceCombatPreviousCardData> previousAttackerCards = attackerState.ToJSONList<ServiceCombatPreviousCardData>("units");
            AttackerCardStatuses = new List<List<ServiceCombatStatusData>>();
            foreach (ServiceCombatPreviousCardData pcard in previousAttackerCards)
            {
                AttackerCardStatuses.Add(pcard.Status);
            }
            // Each resumed unit is matched to every CardMap entry with the same UID (the JSON key
            // minus one, as ServiceCombatPreviousCardData sets it) and gets its status plus base
            // attack, defense, rarity and skills reapplied; units with no match change nothing.
            foreach (ServiceCombatPreviousCardData pcard in previousAttackerCards)
            {
                //find card in card map
                foreach (ServiceCombatCardMapData card in CardMap)
                {
                    if (card.CardUID == pcard.CardUID)
                    {
                        card.SetStatus(pcard.Status);
                        card.Stats.UpdateOnBattleResume(pcard.BaseAttack, pcard.BaseDefense, pcard.BaseRarity,pcard.Skills);
                    }
                }
            }

            JSONObject defenderState = json.GetField("state_data").GetField("defender_state");
            DefenderFieldUIDs = JSONUtils.ToJSONIntList(defenderState, "field" );
            DefenderHealth = JSONUtils.ToJSONInt(defenderState, "health");
            DefenderMaxHealth = JSONUtils.ToJSONInt(defenderState, "max_health");
            DefenderFieldOrder = defenderState.GetField("hidden_field_order").ToDictionary();
            if (json.GetField("state_data").HasField("defender_deck"))
            {
                DefendDeck = json.GetField("state_data").GetField("defender_deck").ToJSONList<ServiceCombatCardMapData>("units");
                if (DefenderDeckSize == 0)
                    DefenderDeckSize = DefendDeck.Count;
            }
            DefenderHand = JSONUtils.ToJSONIntList(defenderState, "hand");
            // The attacker-named locals are reused here for the defender's hand and drawn counts.
            attackerHand = defenderState.GetField("hand").ToDictionary() != null ? defenderState.GetField("hand").ToDictionary().Count : 0;
            attackerDrawn = defenderState.GetField("drawn").ToDictionary() != null ? defenderState.GetField("drawn").ToDictionary().Count : 0;
            DefenderDeckSize -= attackerDrawn - attackerHand;
            List<ServiceCombatPreviousCardData> previousDefenderCards = defenderState.ToJSONList<ServiceCombatPreviousCardData>("units");
            DefenderCardStatuses = new List<List<ServiceCombatStatusData>>();
            foreach (ServiceCombatPreviousCardData pcard in previousDefenderCards)
            {
                DefenderCardStatuses.Add(pcard.Status);
            }
            foreach (ServiceCombatPreviousCardData pcard in previousDefenderCards)
            {
                //find card in card map
                foreach (ServiceCombatCardMapData card in CardMap)
                {
                    if (card.CardUID == pcard.CardUID)
                    {
                        card.SetStatus(pcard.Status);
                        card.Stats.UpdateOnBattleResume(pcard.BaseAttack, pcard.BaseDefense, pcard.BaseRarity,pcard.Skills);
                    }
                }
            }
            // Resume values replace player_maxhealth, enemy_maxhealth and enemy_size, chosen by
            // side through PlayerIsAttacker, so this must come after both sides are parsed.
            PlayerMaxHealth = PlayerIsAttacker ? AttackerMaxHealth : DefenderMaxHealth;
            EnemyMaxHealth = PlayerIsAttacker ? DefenderMaxHealth : AttackerMaxHealth;
            EnemySize = PlayerIsAttacker ? DefenderDeckSize : AttackerDeckSize;

            // Empty turns numbered 0 are inserted at the front until two exist: with no turns two
            // are added and resumeTurn is 0; with 5 turns none are added and resumeTurn is 3.
            while(Turns.Count < 2)
            {
                ServiceCombatTurnData resumeTurn = new ServiceCombatTurnData();
                resumeTurn.Turn = 0;
                Turns.Insert(0, resumeTurn);
            }

            resumeTurn = Turns.Count - 2;
        }
    }


	public bool IsArenaBattle
	{
		// Any positive EnemyID counts as an arena battle.
		get { return EnemyID > 0; }
	}


	public bool InLiveBattle
	{
		get { return false; }
	}

	public bool MissionExists
	{
		get { return MissionID > 0; }
	}

	public override string ToString()
	{
		// The AttackDeck slot prints AttackerDeckSize, and the list fields print their own
		// ToString rather than their items.
		return string.Format("[ServiceCombatData: BattleID={0}, HostID={1}, HostIsAttacker={2}, AttackCommanderID={3}, AttackDeck={4}, DefendCommanderID={5}, EnemySize={6}, MissionID={7}, Turns={8}, CardMap={9}, EndTime={10}, IsWinner={11}, IsLoser={12}, InLiveBattle={13}, MissionExists={14}]", BattleID, HostID, HostIsAttacker, AttackCommanderID, AttackerDeckSize, DefendCommanderID, EnemySize, MissionID, Turns, CardMap, EndTime, IsWinner, IsLoser, InLiveBattle, MissionExists);
	}
}
