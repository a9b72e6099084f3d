/*
 * Turns a guild-list service response into a list of guild records, taken from either a recruiting
 * list or a plain list.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class GetGuildsResponse : GameServiceResponse
{
    public GetGuildsResponse(JSONObject json) : base (json)
    {
        if (json.HasField("recruiting_guilds"))   
            Guilds = json.ToJSONList<ServiceGuildData>("recruiting_guilds");
        // When both fields are present, "guilds" is read second and replaces the recruiting list.
        if (json.HasField("guilds"))  
            Guilds = json.ToJSONList<ServiceGuildData>("guilds");
    }

    public List<ServiceGuildData> Guilds { get; private set; }
}
