/// <summary>
/// Int-backed effect kinds, numbered 0 to 2 by declaration order.
/// </summary>
public enum TEffect : int
{
	Skill,
	MapBG,
	CombatBG,		
}
