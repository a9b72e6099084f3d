/*
 * Unpacks another player's profile from "user_profile_info" into user data, PvP data, commander
 * card and optional guild. If the block is missing, every property stays null.
 */
using UnityEngine;
using DorvaDex.Data;

public class GetUserProfileResponse : GameServiceResponse
{
    public GetUserProfileResponse(JSONObject json) : base(json)
    {
        if (json.HasField("user_profile_info"))
        {
            JSONObject profile = json.GetField("user_profile_info");
            UserData = new ServiceUserData(profile);
            PVPData = new ServicePVPPlayerData(profile.GetField("pvp_data"));

            // If the commander has no values, it falls back to unit id 0 and level 1, which gives
            // a card record even when the fields are missing.
            int commanderUnitId = profile.GetField("commander").ToJSONInt("unit_id", 0);
            int commanderLevel = profile.GetField("commander").ToJSONInt("level", 1);
            CommanderData = new ServiceCardData(commanderUnitId, commanderLevel);

            // The guild is optional, so GuildData stays null for players without one.
            if (profile.HasField("guild"))
            {
                GuildData = new ServiceGuildData(profile.GetField("guild"));
            }
        }
    }

    public ServiceUserData UserData { get; private set; }
    public ServicePVPPlayerData PVPData { get; private set; }
    public ServiceCardData CommanderData { get; private set; }
    public ServiceGuildData GuildData { get; private set; }
}
