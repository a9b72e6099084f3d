/*
 * Parses a store feature filter: a rarity range from min_rarity and max_rarity, and two
 * comma-separated strings turned into a list of set ids and a list of trait names.
 * ServiceStoreItemData uses the traits to fill description placeholders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStoreFeatureData : ServiceData
{
    public ServiceStoreFeatureData() {}
    public ServiceStoreFeatureData(JSONObject json)
    {
        Map(json);
    }

    public int RarityMin { get; set; }
    public int RarityMax { get; set; }
    public List<int> Sets { get; set; }
    public List<string> Traits { get; set; }


    public override void Map(JSONObject json)
    {
        // Unlike most Map overrides here, base.Map is not called.
        RarityMin = JSONUtils.ToJSONInt(json, "min_rarity", 0);
        RarityMax = JSONUtils.ToJSONInt(json, "max_rarity", 0);

        Sets = new List<int>();
        string setString = JSONUtils.ToJSONString(json, "set", string.Empty);
        // Each comma-separated part that parses as an int is kept, and the rest are dropped. For
        // example, "3,x,7" gives Sets [3, 7]. A missing or empty "set" leaves Sets as an empty
        // list, not null.
        if (setString.Length > 0)
        {
            Array.ForEach(setString.Split(','), (string x) => 
            {
                int setID = 0;
                if (int.TryParse(x, out setID))
                {
                    Sets.Add(setID);
                }
            });
        }

        Traits = new List<string>();
        setString = JSONUtils.ToJSONString(json, "type", string.Empty);
        if (setString.Length > 0)
        {
            // Trait parts are kept exactly as written, with no trimming or filtering. For example,
            // "fire, ice" gives "fire" and " ice".
            Array.ForEach(setString.Split(','), (string x) => 
            {
                Traits.Add(x);
            });
        }
    }
}
