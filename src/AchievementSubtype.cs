/// <summary>
/// Quest list filters; All shows every quest.
/// </summary>
public enum AchievementSubtype
{
	All,
}
