/*
 * Maps a hero's training data, which is the hero ID plus a list of per-level boosts, and a
 * separate cost record for one training step. Each boost level reads its type, ID, multiplier and
 * IPModifier either from a nested boost object or from the level object itself, so both JSON
 * shapes give the same fields. BoostType is meant to be compared against the three string
 * constants.
 */
using LanviMex.Utils;
using DorvaDex.Data;
using System.Collections.Generic;

public class ServiceHeroTrainingBoostLevelData : ServiceData
{
    /// <summary>
    /// Values matched against BoostType; a missing type reads as an empty string and matches none
    /// of them.
    /// </summary>
    public const string STAT_BOOST = "stat";
    public const string SKILL_BOOST = "skill";
    public const string DROP_BOOST = "drop";

    public ServiceHeroTrainingBoostLevelData() { }
    public ServiceHeroTrainingBoostLevelData(JSONObject json) 
    { 
        Map (json);
    }

    #region Public Members
    public int Level { get; set; }
    public string BoostType { get; set; }
    public string BoostID { get; set; }
    public float Multiplier { get; set; }
    public int IPModifier { get; set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        Level = json.ToJSONInt("level", 0);

        // When the nested boost object is present it wins, and any flat type, id, mult or y fields
        // on the level object are ignored.
        if (json.HasField("boost"))
        {
            JSONObject boostObject = json.GetField("boost");
            BoostType = boostObject.ToJSONString("type", string.Empty);
            BoostID = boostObject.ToJSONString("id", string.Empty);
            Multiplier = boostObject.ToJSONFloat("mult", 0f);
            IPModifier = boostObject.ToJSONInt("y", 0);
        }
        else
        {
			// This makes use of the old style data.
            BoostType = json.ToJSONString("type", string.Empty);
            BoostID = json.ToJSONString("id", string.Empty);
            Multiplier = json.ToJSONFloat("mult", 0f);
            IPModifier = json.ToJSONInt("y", 0);
        }
    }
    #endregion
}

public class ServiceHeroTrainingCostData: ServiceData
{
    public ServiceHeroTrainingCostData() { }
    public ServiceHeroTrainingCostData(JSONObject json) 
    { 
        Map (json);
    }

    #region Public Members
    /// <summary>
    /// ID, TimeRequired and PremiumSpeedUpCost come from the top level, while the ingredient item
    /// and count sit inside a nested cost object.
    /// </summary>
    public int ID { get; set; }
    public int TimeRequired { get; set; }
    public int IngredientID { get; set; }
    public int IngredientQuantity { get; set; }
    public int PremiumSpeedUpCost { get; set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        ID = json.ToJSONInt("id", 0);
        TimeRequired = json.ToJSONInt("time_required", 0);
        // Each ingredient line looks the cost object up again with GetField before reading its
        // value.
        IngredientID = json.GetField("cost").ToJSONInt("item", 0);
        IngredientQuantity = json.GetField("cost").ToJSONInt("num", 0);
        PremiumSpeedUpCost = json.ToJSONInt("hc_cost", 0);
    }
    #endregion
}

public class ServiceHeroTrainingData: ServiceData
{
    public ServiceHeroTrainingData() { }
    public ServiceHeroTrainingData(JSONObject json) 
    { 
        Map (json);
    }

    #region Public Members
    public int HeroID { get; set; }
    public List<ServiceHeroTrainingBoostLevelData> BoostLevels { get; set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        HeroID = json.ToJSONInt("id", 0);
        // The boost levels are read from the upgrade array, each through
        // ServiceHeroTrainingBoostLevelData.Map.
        BoostLevels = json.ToJSONList<ServiceHeroTrainingBoostLevelData>("upgrade");
    }
    #endregion
}
