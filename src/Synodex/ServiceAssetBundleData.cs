/*
 * Describes one downloadable asset bundle: id, file name, version and loading flags. Its defaults,
 * such as version 1 and preload on, apply when fields are missing.
 */
using DorvaDex.Data;

namespace Synodex
{
    public class ServiceAssetBundleData : ServiceData
    {
        public ServiceAssetBundleData() { }
        public ServiceAssetBundleData(JSONObject json)
        {
            Map(json);
        }
        public int id { get; set; }
        public string name { get; set; }
        public int version { get; set; }
        public bool preload { get; set; }
        public int minLevel { get; set; }
        public bool required { get; set; }
        public bool persistent { get; set; }
        public override void Map(JSONObject json)
        {
            id = json.ToJSONInt("id", 0);
            // The file name comes from "bundle_name" and has a built-in fallback name.
            name = json.ToJSONString("bundle_name", "bundle1.unity3d");
            version = json.ToJSONInt("version", 1);
            // preload defaults to true while required and persistent default to false, so a bare
            // entry is preloaded but optional.
            preload = json.ToJSONBool("preload", true);
            required = json.ToJSONBool("required", false);
            minLevel = json.ToJSONInt("min_level", 0);
            persistent = json.ToJSONBool("persistent", false);
        }
    }
}
