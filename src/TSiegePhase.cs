/// <summary>
/// Siege phases numbered 0 to 7 in order, with None as the zero default.
/// </summary>
public enum TSiegePhase : int
{
	None,
	OptIn,
	Matchmaking,
	Prep,
	Battle,
	Scoring,
	Ended,
	Over,
}
