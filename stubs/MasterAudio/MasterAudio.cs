// Stand-in for Master Audio (namespace DarkTonic.MasterAudio): callers import the namespace and call nothing in it.
namespace DarkTonic.MasterAudio
{
	public static class MasterAudio
	{
	}
}
