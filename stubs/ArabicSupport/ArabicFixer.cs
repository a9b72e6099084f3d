// Stand-in for ArabicSupport: callers import the namespace and call nothing in it.
namespace ArabicSupport
{
	public static class ArabicFixer
	{
	}
}
