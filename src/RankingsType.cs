/// <summary>
/// Whose rankings a reward list opens on.
/// </summary>
public enum RankingsType
{
	PLAYER,
}
