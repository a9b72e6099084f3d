/*
 * Describes a starter pack: an integer pack id, a name, a description, a commander id and a list
 * of card ids. Map fills these from the "id", "name", "description", "commander_id" and "card"
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStarterPackData : ServiceData
{
    public ServiceStarterPackData()
    {
        // Only the parameterless constructor creates an empty CardIDs list. The JSON constructor
        // relies on Map to assign the list parsed from "card".
        CardIDs = new List<string>();
    }
    public ServiceStarterPackData(JSONObject json)
    {
        Map(json);
    }


    public int PackID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string CommanderId { get; set; }
    public List<string> CardIDs { get; set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        PackID = JSONUtils.ToJSONInt(json, "id", 0);
        Name = JSONUtils.ToJSONString(json, "name", string.Empty);
        Description = JSONUtils.ToJSONString(json, "description", string.Empty);
        CommanderId = JSONUtils.ToJSONString(json, "commander_id", string.Empty);
        CardIDs = JSONUtils.ToJSONStringList(json, "card");
    }

    public override string ToString()
    {
        // Returns an empty string, not a summary of the fields, so logging an instance shows
        // nothing.
        return string.Empty;
    }
}
