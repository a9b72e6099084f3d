/*
 * A card placed in a deck, extending ServiceCardData with deck and slot position, level limits,
 * upgrade cost and time, salvage value, SP, quantity and flags. Instances come from JSON through
 * Map, from a card ID with optional JSON, or as a copy of another instance through CopyData.
 */
using System;
using DorvaDex.Data;
using LanviMex.Data;

[Serializable]
public class ServiceDeckCardData : ServiceCardData
{
	public ServiceDeckCardData()
	{

	}

	public ServiceDeckCardData(int cardID, int level) : base(cardID, level)
	{

	}

	public ServiceDeckCardData(LanviMex.Data.Card card, int level) : base(card, level)
	{

	}

	public ServiceDeckCardData(ServiceDeckCardData data)
	{
		CopyData(data);
	}

	public ServiceDeckCardData(JSONObject json)
	{
		base.Map(json);
		Map(json);
	}

	/// <summary>
	/// When json is null the card gets unit index 0 and level 1; CardID is assigned last so the
	/// cardID argument wins over any unit_id in the JSON.
	/// </summary>
	public ServiceDeckCardData(int cardID, JSONObject json)
	{
		if(json == null)
		{
			UnitIndex = 0;
			Level = 1;
		}
		else
		{
			Map(json);
		}

		CardID = cardID;
	}

	public int DeckID {get; set;}
	public int SlotID {get; set;}
	public int MaxLevel {get; set;}
	public int SalvageValue {get;set;}
	public int UpgradeCost { get;set; }

	public int UpgradeTime { get; set; }

	public int CurrentSP { get; set; }
	public bool IsNew { get; set; }
	public int Quantity { get; set; }
	public bool Bonus { get; set; }
	public bool Reserved { get; set; }

	/// <summary>
	/// Copies base data first, then the ID and level fields and every deck property, so the copy
	/// matches the source in each field set here.
	/// </summary>
	protected void CopyData(ServiceDeckCardData data)
	{
		base.CopyData(data);

		// UID Data
		CardID = data.CardID;
		CardUID = data.CardUID;
		UnitIndex = data.UnitIndex;
		Level = data.Level;
		IsUncrafted = data.IsUncrafted;
		Fragments = data.Fragments;
		IsReadyToUpgrade = data.IsReadyToUpgrade;

		DeckID = data.DeckID;
		SlotID = data.SlotID;
		MaxLevel = data.MaxLevel;
		SalvageValue = data.SalvageValue;
		UpgradeCost = data.UpgradeCost;
		UpgradeTime = data.UpgradeTime;
		CurrentSP = data.CurrentSP;
		IsNew = data.IsNew;
		Quantity = data.Quantity;
		Bonus = data.Bonus;
		Reserved = data.Reserved;

  }

	public override void Map(JSONObject json)
	{
		base.Map(json);

		// UID Data
		UnitIndex = json.ToJSONInt("unit_index", -1);
		CardID = json.ToJSONInt("unit_id", -1);

		SlotID = json.ToJSONInt("slot_id", -1);
		DeckID = json.ToJSONInt("deck_id", 0);
		Level = json.ToJSONInt("level", 1);
		MaxLevel = json.ToJSONInt("max_level", 1);
		UpgradeCost = json.ToJSONInt("upgrade_cost", 1);
		UpgradeTime = json.ToJSONInt("upgrade_time", 1);
		SalvageValue = json.ToJSONInt("salvage_value", 1);
		CurrentSP = json.ToJSONInt("sp", 0);
		Bonus = json.ToJSONBool("bonus", false);
		Reserved = json.ToJSONBool("reserved", false);
		// Quantity is not in the JSON and is reset to 1 on every map.
		Quantity = 1;
  }
}
