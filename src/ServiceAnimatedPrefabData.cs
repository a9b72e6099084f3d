/*
 * Describes an animated prefab to load from an asset bundle, naming its animation and opening
 * sound. Missing strings become empty and a missing bundle id becomes 0.
 */
using DorvaDex.Data;

public class ServiceAnimatedPrefabData : ServiceData
{
    public ServiceAnimatedPrefabData() { }
    public ServiceAnimatedPrefabData(JSONObject json)
    {
        Map(json);
    }
    public string PrefabName { get; set; }
    public string AnimationName { get; set; }
    public int BundleID { get; set; }
    public string Sound { get; set; }
    public override void Map(JSONObject json)
    {
        // Base fields are mapped first, then this class reads its own keys.
        base.Map(json);
        PrefabName = json.ToJSONString("prefab", string.Empty);
        AnimationName = json.ToJSONString("animation", string.Empty);
        BundleID = json.ToJSONInt("bundle_id", 0);
        // Sound comes from the "open_sound" key.
        Sound = json.ToJSONString("open_sound", string.Empty);
    }
}
