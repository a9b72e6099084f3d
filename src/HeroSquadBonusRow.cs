/*
 * Fills one bonus row: the multiplier as a whole percent, an optional unit-type icon looked up
 * from IPModifier, and an icon chosen by BoostType.
 */
using UnityEngine;
using TMPro;
using LanviMex.Data;

public class HeroSquadBonusRow : MonoBehaviour
{
	public Transform BonusContainer;
	public AssetPrefab ItemIconAsset;
	public tk2dSprite StatIcon;
	public TextMeshPro BonusText;
	public tk2dSprite IPIcon;

	public void Init(ServiceHeroTrainingBoostLevelData bonusData)
	{
		// Example: a multiplier of 0.15 shows +15%.
		int percentBonus = Mathf.RoundToInt(bonusData.Multiplier * 100);
		BonusText.text = "+" + percentBonus + "%";
		UnitType ip = Managers.Card.GetUnitTypeByID(bonusData.IPModifier);
		// With no unit type, the bonus is centred; with one, its icon is shown and the bonus
		// shifts left by 0.45.
		if (ip == null)
		{
			IPIcon.gameObject.SetActive(false);
			BonusContainer.localPosition = Vector3.zero;
		}
		else
		{
			IPIcon.gameObject.SetActive(true);
			IPIcon.SetSprite(ip.Logo);
			BonusContainer.localPosition = new Vector3(-0.45f, 0.0f, 0.0f);
		}

		// Boost types not listed below leave both icons as they were.
		switch(bonusData.BoostType)
		{
		case "stat":
			ItemIconAsset.gameObject.SetActive(false);
			StatIcon.gameObject.SetActive(true);
			// Any stat other than health gets the attack icon.
			if (bonusData.BoostID == "health")
				StatIcon.SetSprite("card_icon_health");
			else
				StatIcon.SetSprite("card_icon_attack");	

			break;

		case "skill":
			ItemIconAsset.gameObject.SetActive(false);
			StatIcon.gameObject.SetActive(true);
			SkillType skill = Managers.Card.GetSkillTypeByID(bonusData.BoostID);
			StatIcon.SetSprite(skill != null ? skill.Icon : "placeholderSkillIcon");
			break;

		case "drop":
			ItemIconAsset.gameObject.SetActive(true);
			StatIcon.gameObject.SetActive(false);
			int itemId = 0;
			// A non-numeric BoostID leaves itemId at 0, which is looked up like any other id.
			int.TryParse(bonusData.BoostID, out itemId);
			ServiceItemData item = Managers.Items.GetItem(itemId);
			if (item != null)
			{
				ServiceAssetPrefabData asset = item.AssetPrefabSmall != null ? item.AssetPrefabSmall : item.AssetPrefab;
				// The small prefab is shown at 0.9 and the full prefab shrunk to 0.3; the scale is
				// applied in the load callback.
				float itemScale = item.AssetPrefabSmall != null ? 0.9f : 0.3f;
				ItemIconAsset.SetCallback((GameObject obj) => { ItemIconAsset.transform.localScale = Vector3.one * itemScale; });
				ItemIconAsset.LoadAsset(asset);
			}
			break;
		}
	}
}
