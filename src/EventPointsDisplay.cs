using TMPro;
using UnityEngine;

/// <summary>
/// The player's points in an event with the event's points icon; in a guild war, the player's own
/// points there.
/// </summary>
public class EventPointsDisplay : MonoBehaviour
{
	public TextMeshPro PointsText;
	public AssetPrefab IconAsset;

	public void initialize(ServiceEventData data)
	{
		int points = data.Type == ServiceEventData.EVENT_TYPE_GUILD_WAR && data.GuildWarData != null ? data.GuildWarData.PersonalPoints : data.Points;
		PointsText.text = points.ToString();

		if (data.PointsAsset != null)
		{
			IconAsset.LoadAsset(data.PointsAsset);
		}
		else
		{
			IconAsset.LoadAsset("EventPointsIcon");
		}
	}
}
