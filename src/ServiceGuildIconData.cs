/*
 * Maps one guild icon entry from JSON; a missing id becomes 0.
 */
using DorvaDex.Data;

public class ServiceGuildIconData : ServiceData {

    #region Constructors

    public ServiceGuildIconData() {}

    #endregion

    #region Properties

    public int IconId { get; set; }
    public string Name { get; set; }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        IconId = json.ToJSONInt("id", 0);
        Name = json.ToJSONString("name");
    }

    #endregion

}
