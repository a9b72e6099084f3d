/*
 * Maps the two menu characters and their bundle IDs from JSON. When c1 or c2 is missing, the name
 * falls back to a fixed default string and the bundle ID to 0; only Map can set these values.
 */
using DorvaDex.Data;

public class ServiceMenuCharacterData: ServiceData
{
    public ServiceMenuCharacterData() { }
    public ServiceMenuCharacterData(JSONObject json) 
    { 
        Map (json);
    }
        
    #region Public Members
    public string Character1 { get; private set; }
    public int Character1_BundleID { get; private set; }

    public string Character2 { get;  private set; }
    public int Character2_BundleID { get; private set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        Character1 = json.ToJSONString("c1", "bender");
        Character1_BundleID = json.ToJSONInt("c1_bundle", 0);
        Character2 = json.ToJSONString("c2", "fry");
        Character2_BundleID = json.ToJSONInt("c2_bundle", 0);
    }
    #endregion
}
