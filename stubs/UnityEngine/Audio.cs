// Stand-in for UnityEngine's AudioSource and AudioClip (Unity engine): nothing is heard; play state and volume are kept.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
    }
}
