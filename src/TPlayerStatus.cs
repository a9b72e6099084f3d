/// <summary>
/// A Guest plays on a Kongregate guest account.
/// </summary>
public enum TPlayerStatus : int
{
	Registered,
	Guest,
}
