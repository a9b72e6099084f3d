/*
 * Fills a mission card with the commander's portrait, loaded from its bundle with a placeholder,
 * and the enemy name, from either a Mission or a ServiceMissionData. Only the ServiceMissionData
 * overload also sets the mastery pips.
 */
using LanviMex.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MissionCardView : MonoBehaviour
{
	public Image Portrait;
	public TextMeshProUGUI NameText;
	public Image[] MasteryPips;

	public int MissionID
	{
		get;
		set;
	}

	// ------------------------ API ------------------------

    public void InitWithMission(Mission mission)
	{
		MissionID = mission.ID;

		Card card = Managers.Card.GetCardByID(mission.CommanderID);
		CardLevelStats stats = Managers.Card.GetCardStats(mission.CommanderID, mission.CommanderLevel);
		Managers.Sprite.LoadSpriteFromBundle(Portrait, card.Picture, card.BundleID, "heroPortraitPlaceholder");
		NameText.text = mission.EnemyName;
	}

	public void InitWithMission(ServiceMissionData mission)
	{
		MissionID = mission.MissionID;

		Card card = Managers.Card.GetCardByID(mission.CommanderID);
		CardLevelStats stats = Managers.Card.GetCardStats(mission.CommanderID, mission.CommanderLevel);
		Managers.Sprite.LoadSpriteFromBundle(Portrait, card.Picture, card.BundleID, "heroPortraitPlaceholder");
		NameText.text = mission.EnemyName;

		for (int i = 0; i < MasteryPips.Length; i++)
		{
			// Level - 1 pips are filled, capped by the pip count. Level 3 fills pips 0 and 1;
			// level 1 or less leaves all pips empty.
			if (i + 1 >= mission.Level)
			{
				MasteryPips[i].sprite = Managers.Sprite.getSpriteByName("pipEmpty");
			}
			else
			{
				MasteryPips[i].sprite = Managers.Sprite.getSpriteByName("pipFilled");
			}
		}
	}
}
