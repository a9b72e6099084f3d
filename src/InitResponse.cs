/*
 * Parses the large startup payload the client gets at init or refresh. It covers the user, tasks,
 * cards, decks, store items, starter packs, battleground effects, events, caps and version info.
 * It stores any reward blob in PlayerPrefs for later reading. It also builds a level-to-XP table
 * and an optional battle to resume.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class InitResponse : APIResponse
{
    public InitResponse()
    {
    }

    public InitResponse( JSONObject json ) : base( json )
    {
        UserData = new ServiceUserData( json.GetField("user_data") );
        UserTaskData = json.ToJSONList<ServiceUserTaskData>("user_tasks");
        Cards = json.ToJSONList<ServiceDeckCardData>("user_units");
        Decks = json.ToJSONList<ServiceDeckData>("user_decks");
        StoreItems = json.ToJSONList<ServiceStoreItemData>("store_items");
        StarterPacks = json.ToJSONList<ServiceStarterPackData>( "starter_packs" );
        BattlegroundEffects = json.ToJSONList<ServiceCombatBattlegroundEffectData>( "battleground_effect_data" );
        // Any positive value counts as a battle waiting to resume.
        battleToResume = json.ToJSONInt("battle_to_resume",0) > 0;
        MaxEnergy = json.ToJSONInt("max_energy", 0);
        MaxStamina = json.ToJSONInt("max_stamina", 0);
        LatestClientVersion = json.ToJSONInt("client_version", 0);
        iTunesAppID = json.ToJSONString("iTunesAppId");
        EventData = json.ToJSONList<ServiceEventData>("active_events");

        //init event
        if (json.HasField("init_rewards"))
        {
            // Init and refresh rewards share the same PlayerPrefs key, stored as raw JSON text.
            PlayerPrefs.SetString("init_rewards", json.GetField("init_rewards").ToString() );
        }

        //refresh event
        if (json.HasField("rewards"))
        {
            // Written after init_rewards, so when both fields are present the refresh rewards win.
            PlayerPrefs.SetString("init_rewards", json.GetField("rewards").ToString());
        }

        if (json.HasField("player_levels"))
        {
            // UserLevels stays null unless player_levels is present.
            UserLevels = new Dictionary<int, int>();
            foreach (JSONObject jLevel in json.GetField("player_levels").list)
            {
                // Each child's key is parsed with int.Parse, so a non-numeric key throws
                // FormatException and a repeated key throws ArgumentException from Dictionary.Add.
                UserLevels.Add(int.Parse(jLevel.Key), jLevel.ToJSONInt("xp", 0));
            }
        }

        // Stays null when there is no active battle.
        PrevBattleData = json.ToJSONValue<ServiceCombatData>("active_battle_data", null);
    }

    public ServiceUserData UserData { get; set; }
	public List<ServiceUserTaskData> UserTaskData {get; set;}
	public List<ServiceDeckCardData> Cards { get; set; }
	public List<ServiceDeckData> Decks { get; set; }
	public List<ServiceStoreItemData> StoreItems { get; set; }
    public List<ServiceEventData> EventData { get; set; }
    public List<ServiceStarterPackData> StarterPacks { get; set; }
    public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects { get; set; }
    public Dictionary<int, int> UserLevels { get; set; }
    public ServiceCombatData PrevBattleData { get; set; }
	public int MaxEnergy {get; set; }
	public int MaxStamina {get; set; }
    public string iTunesAppID { get; set; }
    public int LatestClientVersion { get; set; }
    public bool battleToResume { get; set; }

    public override string ToString()
    {
        // Dereferences UserData and Cards, so both must have been set before this is called.
        return string.Format("[InitResponse: UserData={0}, Cards={1}]", UserData.ToString(), Cards.Count);
    }
}
