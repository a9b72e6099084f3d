// Stand-in for DOTween (namespace DG.Tweening): callers import the namespace and call nothing in it.
namespace DG.Tweening
{
	public static class DOTween
	{
	}
}
