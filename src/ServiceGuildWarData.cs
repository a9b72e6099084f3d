/*
 * Builds a guild war record from a JSON object: localized text, the guild's rank and points, an
 * energy meter, the list of matches and a current match. Map reads GuildWarID first because the
 * localization keys are built from it. It reads the war's guild rank and match start time before
 * the matches so it can push them down into each ServiceGuildWarMatchData, replacing what those
 * matches read from their own JSON.
 */
using LanviMex.Utils;
using DorvaDex.Data;
using System.Collections.Generic;

public class ServiceGuildWarData : ServiceData
{
    public ServiceGuildWarData() { }
    public ServiceGuildWarData(JSONObject json) 
    { 
        Map (json);
    }
        
    #region Public Members
    public int GuildWarID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    public int GuildRank { get; set; }
    public int GuildPoints { get; set; }
    public int PersonalPoints { get; set; }

    public ServiceAssetPrefabData EnergyAsset { get; set; }

    public string EnergyName { get; set; }
    public int MaxEnergy { get; set; }
    public int Energy { get; set; }

    public List<ServiceGuildWarMatchData> Matches { get; set; }
    public ServiceGuildWarMatchData CurrentMatch { get; set; }
    public long MatchStartTime { get; set; }
    /// <summary>
    /// Only Map can set this; code outside the class can only read it.
    /// </summary>
    public long MatchDuration { get; private set; }
    public int MinimumGuildSizeReq { get; set; }

    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        base.Map(json);

        GuildWarID = json.ToJSONInt("id", 0);
        // The key is built from the ID read just above, e.g. GuildWarID 12 gives
        // guild_war_12_name, and a missing id gives guild_war_0_name; the description and energy
        // name keys follow the same pattern.
        Name = LocalizationUtil.LocalizeString(json.ToJSONString("name", string.Empty), string.Format("guild_war_{0}_name", GuildWarID));
        Description = LocalizationUtil.LocalizeString(json.ToJSONString("desc", string.Empty), string.Format("guild_war_{0}_desc", GuildWarID));

        GuildRank = json.ToJSONInt("guild_rank", 0);
        GuildPoints = json.ToJSONInt("guild_points", 0);
        PersonalPoints = json.ToJSONInt("personal_points", 0);

        // Without an energy_prefab field EnergyAsset is left as it was, which is null on a freshly
        // constructed object; the same holds for the energy fields and Matches below.
        if (json.HasField("energy_prefab"))
            EnergyAsset = new ServiceAssetPrefabData(json.GetField("energy_prefab"));

        if (json.HasField("energy"))
        {
            JSONObject mapObject = json.GetField("energy");
            EnergyName = LocalizationUtil.LocalizeString(mapObject.ToJSONString("display_name", string.Empty), string.Format("guild_war_{0}_energy", GuildWarID));
            MaxEnergy = mapObject.ToJSONInt("max_value", 0);
            Energy = mapObject.ToJSONInt("current_value", 0);
        }

        if(json.HasField("guild_war_matches")) 
        { 
            Matches = json.ToJSONList<ServiceGuildWarMatchData>("guild_war_matches");
            // Every match gets the war-level rank, replacing the guild_rank each match read from
            // its own JSON, so GuildRank must be mapped before this loop.
            foreach (ServiceGuildWarMatchData match in Matches)
                match.PlayerGuildRank = GuildRank;
        }

        MatchStartTime = json.ToJSONLong("match_start_time", 0);
        MatchDuration = json.ToJSONLong("match_duration", 0);

        // Both branches set the rank and start time, so after Map CurrentMatch is never null and
        // its StartTime is always the war's match_start_time, even if the match JSON carried its
        // own start_time.
        if (json.HasField("guild_war_current_match"))
        {
            CurrentMatch = new ServiceGuildWarMatchData(json.GetField("guild_war_current_match"));
            CurrentMatch.PlayerGuildRank = GuildRank;
            CurrentMatch.StartTime = MatchStartTime;
        }
        else
        {
            CurrentMatch = new ServiceGuildWarMatchData();
            CurrentMatch.PlayerGuildRank = GuildRank;
            CurrentMatch.StartTime = MatchStartTime;
        }

        MinimumGuildSizeReq = json.ToJSONInt("min_members", 0);
    }
    #endregion
}
