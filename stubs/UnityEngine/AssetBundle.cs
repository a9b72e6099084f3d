// Stand-in for UnityEngine.AssetBundle (Unity engine): a bundle holds its downloaded bytes but no engine assets; loading an asset gives a done request with no asset.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal readonly byte[] bytes;

        internal AssetBundle(byte[] bytes) { this.bytes = bytes; }

        public AssetBundleRequest LoadAssetAsync<T>(string name) { return new AssetBundleRequest(); }

        public void Unload(bool unloadAllLoadedObjects) { DestroyNow(); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get { return null; } }
    }
}
