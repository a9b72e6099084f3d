// Stand-in for UnityEngine.AssetBundle (Unity engine): a bundle holds its downloaded bytes but no engine assets.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
    }

    public class AssetBundleRequest : AsyncOperation
    {
    }
}
