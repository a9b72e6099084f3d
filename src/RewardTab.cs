/// <summary>
/// Tabs of the event reward tiers popup, in the order of its toggle buttons.
/// </summary>
public enum RewardTab
{
	Rewards,
	Milestones,
	Battles,
}
