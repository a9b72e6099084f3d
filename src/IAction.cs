/// <summary>
/// Command abstraction in which each implementer places its behaviour in Execute.
/// </summary>
public interface IAction
{
	void Execute();
}
