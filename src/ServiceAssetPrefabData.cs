/*
 * Describes an asset prefab to show: its name, bundle, an optional card id and level, and a
 * display scale. The scale is 1 in both constructors unless the JSON says otherwise.
 */
using DorvaDex.Data;

public class ServiceAssetPrefabData : ServiceData
{
    public ServiceAssetPrefabData(JSONObject json)
    {
        Map(json);
    }

    public ServiceAssetPrefabData()
    {
        // Sets scale to 1 because a float property would otherwise start at 0; the other fields
        // keep their type defaults.
        assetScale = 1.0f;
    }

    public string assetName { get; set; }
    public int assetBundleID { get; set; }
    public int assetCardID { get; set; }
    public int assetCardLevel { get; set; }
    public float assetScale{ get; set; }
    public override void Map(JSONObject json)
    {
        assetName = json.ToJSONString("asset", string.Empty);
        assetBundleID = json.ToJSONInt("bundle_id", 0);
        assetCardID = json.ToJSONInt("card_id", 0);
        assetCardLevel = json.ToJSONInt("card_level", 0);
        // A missing scale falls back to 1.0 to match the parameterless constructor.
        assetScale = json.ToJSONFloat("scale", 1.0f);
    }
}
