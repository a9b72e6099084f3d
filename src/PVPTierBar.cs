/*
 * Draws one PvP tier. The plate, end plate and trophy sprites are named from the level data's
 * Image, platinum ranks get a crown trophy instead, and the text shows pvpLevel. Each part is
 * optional and skipped when unassigned.
 */
using UnityEngine;
using TMPro;

public class PVPTierBar : MonoBehaviour {
	
	public tk2dSlicedSprite FrontPlate;
	public tk2dSprite EndPlate;
	public tk2dSprite TrophyIcon;
	public TextMeshPro TierText;
	
	void Start () {
	
	}
	
	void Update () {
	
	}

	public void initialize(ServicePVPLevelData data, int pvpLevel) {
		var rank = Managers.Arena.GetRankData(data.Id);
		bool isPlatinum = rank.IsPlatinum;

		if (FrontPlate != null) {
			FrontPlate.SetSprite("icon_tierPlate_"+data.Image);
		}
		if (EndPlate != null) {
			EndPlate.SetSprite("icon_tierPlateEnd_"+data.Image);
		}
		if (TrophyIcon != null) {
			if (isPlatinum) {
				TrophyIcon.SetSprite("icon_crown_97_offset");
			} else {
				TrophyIcon.SetSprite("icon_tier_"+data.Image);
			}
		}
		if (TierText != null) {
			TierText.text = pvpLevel.ToString();
		}
	}
}
