/*
 * Parses the upgrade costs for one rarity. The JSON object's own key is the rarity, and each child
 * key is an index into Costs, with index 999 stored in slot 0.
 */
using DorvaDex.Data;

public class ServiceCardUpgradeCostData : DorvaDex.Data.ServiceData
{
    public ServiceCardUpgradeCostData()
    {
        Costs = new int[0];
    }

    public ServiceCardUpgradeCostData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int Rarity
    {
        get;
        set;
    }

    public int[] Costs
    {
        get;
        set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        Rarity = int.Parse(json.Key);
        // Every key must parse as an integer that falls inside the array. For example, keys "1",
        // "2" and "999" with numChildren 3 give a length of 4 and fill slots 1, 2 and 0. A
        // non-numeric key throws a FormatException.
        Costs = new int[json.numChildren + 1];
        foreach (string key in json.keys)
        {
            int index = int.Parse(key);
            if (index == 999)
            {
                index = 0;
            }
            Costs[index] = DorvaDex.Data.JSONUtils.OwnToJSONInt(json[key], 0);
        }
    }
}
