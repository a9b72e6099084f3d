// Stand-in for PlayMaker (namespace HutongGames.PlayMaker): callers import the namespace and call nothing in it.
namespace HutongGames.PlayMaker
{
	public class Fsm
	{
	}
}
