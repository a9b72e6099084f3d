/// <summary>
/// Int-backed combat kinds, numbered 0 to 3 in declaration order, so reordering renumbers them.
/// </summary>
public enum TCombatType : int
{
	Mission,
	Hunting,
	Raid,
	Resume,
}
