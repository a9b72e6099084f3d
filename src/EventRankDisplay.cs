using LanviMex.Utils;
using TMPro;
using UnityEngine;

/// <summary>
/// The player's rank in an event with the event's rank icon; guild wars and sieges show the
/// guild's rank. Unranked shows "N/A".
/// </summary>
public class EventRankDisplay : MonoBehaviour
{
	public TextMeshPro RankText;
	public AssetPrefab IconAsset;

	public void initialize(ServiceEventData data)
	{
		int rank = data.Rank;
		if (data.Type == ServiceEventData.EVENT_TYPE_GUILD_WAR && data.GuildWarData != null)
		{
			rank = data.GuildWarData.GuildRank;
		}
		else if (data.Type == ServiceEventData.EVENT_TYPE_GUILD_SIEGE)
		{
			rank = Managers.GuildSiege.GetSiegeRank();
		}
		RankText.text = rank > 0 ? "#" + rank : LocalizationUtil.LocalizeUI("N/A");

		if (data.RankAsset != null)
		{
			IconAsset.LoadAsset(data.RankAsset);
		}
		else
		{
			IconAsset.LoadAsset("EventRankIcon");
		}
	}
}
