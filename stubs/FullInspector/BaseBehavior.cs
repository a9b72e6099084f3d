// Stand-in for Full Inspector: callers import the namespace and call nothing in it.
namespace FullInspector
{
	public class BaseBehavior : UnityEngine.MonoBehaviour
	{
	}
}
