/*
 * Maps one guild bonus entry from JSON. Each absent key leaves its property at 0 or false, and
 * base.Map is not called.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceGuildBonusData : ServiceData {

    #region Constructors

    public ServiceGuildBonusData() {}

    #endregion

    #region Properties

    public int Level { get; set; }
    public int Type { get; set; }
    public int ActiveMembers { get; set; }
    public float GoldBonus { get; set; }
    public bool Active { get; set; }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        this.Level = json.ToJSONInt("level", 0);
        this.Type = json.ToJSONInt("type", 0);
        this.ActiveMembers = json.ToJSONInt("active_members", 0);
        this.GoldBonus = json.ToJSONFloat("gold_bonus", 0);
        this.Active = json.ToJSONBool("active", false);
    }

    #endregion
}
