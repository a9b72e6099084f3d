/*
 * Maps a level-up reward that can raise the maximum energy by max_energy and can refill energy;
 * both default to no effect when their fields are missing.
 */
using DorvaDex.Data;

public class ServiceLevelRewardData: ServiceData
{
    public ServiceLevelRewardData() { }
    public ServiceLevelRewardData(JSONObject json) 
    { 
        Map (json);
    }

    #region Public Members
    public int EnergyIncrease { get; set; }
    public bool EnergyRefill { get; set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        base.Map(json);
        EnergyIncrease = json.ToJSONInt("max_energy", 0);
        EnergyRefill = json.ToJSONBool("energy_refill", false);
    }
    #endregion
}
