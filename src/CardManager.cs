/*
 * Builds the static card tables and answers lookups over them: cards, skills, card sets, unit
 * types, traits, fusion levels, upgrade and recycle costs, and display strings. Startup broadcasts
 * a loading message, registers LoadCardData for localization updates and starts the first load.
 * The LoadData coroutine parses the tables over several frames, and OnDataLoaded marks the manager
 * started only after the last one is built. Commander unlocks, cost tables and commander XP
 * requirements come from OnAPIResponse instead, and each of those dictionaries stays null until a
 * response carrying its field arrives. The display helpers fill {x}, {y} and {s} placeholders in
 * skill descriptions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LanviMex.Data;
using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Card Manager")]
public class CardManager : GameManager
{
    /// <summary>
    /// Holds every card from the main data followed by the extra lists, in load order; _CardsDict
    /// below indexes the same Card objects by ID.
    /// </summary>
    private List<Card> _Cards;
	private Dictionary<int, Card> _CardsDict;
	
	//card sets
	private Dictionary<int, CardSet> _CardSets;
	
	//skill types by id
	private Dictionary<string, SkillType> _SkillTypes;
	
    //unit types by id
    private Dictionary<int, UnitType> _UnitTypes;

	//unit traits by id
	private Dictionary<string, UnitTrait> _UnitTraits;
	
	//card levels by rarity > level
	private Dictionary<int, Dictionary<int, CardLevel>> _CardLevels;
	
	//rarity -> fusion level -> level
	private Dictionary<int, Dictionary<int, int>> _FusionLevels;

	//commanderID -> unlock data
	private Dictionary<int, ServiceCommanderUnlockData> _CommanderUnlocks;
	
	//rarity -> card upgrade cost data
	private Dictionary<int, ServiceCardUpgradeCostData> _CardUpgradeCosts;
	
	//rarity -> card upgrade with softcurrency cost data
	private Dictionary<int, ServiceCardUpgradeCostData> _CardUpgradeSoftCurrencyCosts;
	
	//rarity -> card recyle value data
	private Dictionary<int, ServiceCardUpgradeCostData> _CardRecycleValues;

	//commander xp levels by level
	private Dictionary<int, int> _CommanderXPLevels;
	
	/// <summary>
	/// getRarityColor returns these for rarities 1 through 7, and COLOR_T1 for any other value.
	/// </summary>
	private Color COLOR_T1 = new Color(0.62f, 0.62f, 0.62f); //C (grey)
	private Color COLOR_T2 = new Color(0.14f, 0.81f, 0.37f); //UC (green)
	private Color COLOR_T3 = new Color(0.21f, 0.60f, 0.86f); //R (blue)
	private Color COLOR_T4 = new Color(0.80f, 0.22f, 0.90f); //SR (purple)
	private Color COLOR_T5 = new Color(1, 0.87f, 0.22f); //UR (gold)
	private Color COLOR_T6 = new Color(1, 0.80f, 0); //LR (gold?)
	private Color COLOR_T7 = new Color(1, 1, 0); //CR (deepgold?)
	
	/// <summary>
	/// Recomputed on every load: ComboCardCount counts combo cards that are neither commanders nor
	/// hidden, and RegularCardCount counts every other card that is neither commander nor hidden.
	/// </summary>
	public int ComboCardCount {get; private set;}
	public int RegularCardCount {get; private set;}
	
    public override void Startup()
    {
		Messenger<string>.Broadcast("LOADING_EVENT", "Loading cards...");
		// Every localization update reruns the whole load, so names and descriptions are rebuilt;
		// Shutdown removes this same delegate.
		Messenger.AddListener("LOCALIZATION_UPDATED", LoadCardData);

		LoadCardData();
    }
	
	public override void Shutdown()
	{
		Messenger.RemoveListener("LOCALIZATION_UPDATED", LoadCardData);

		_status = TManagerStatus.Shutdown;
	}
	
	private void LoadCardData()
	{
		// Skill types, cards, card sets, unit types and traits are all parsed from the same
		// "cards" text, each by a different mapper; "levels" feeds only the level tables.
		StartCoroutine(LoadData(Managers.Data.GetData("cards"), Managers.Data.GetExtraDataList("extra_cards"), Managers.Data.GetData("levels"), OnDataLoaded));
	}
	
    /// <summary>
    /// Each yield return 0 lets a frame pass between stages, and callback runs only after the last
    /// table is built. Tables are replaced one stage at a time, so during a reload some lookups
    /// read new tables while others still read the previous ones.
    /// </summary>
    private IEnumerator LoadData(string cardData, List<string> extraCardsList, string levelData, Action callback)
    {
	Debug.Log("card data starting to load...");

	StaticDataProvider<CardLevel, CardLevelMapper> levelDat = new StaticDataProvider<CardLevel, CardLevelMapper>(levelData);
	List<CardLevel> levels = levelDat.SelectAll();

	_CardLevels = new Dictionary<int, Dictionary<int, CardLevel>>();
	_FusionLevels = new Dictionary<int, Dictionary<int, int>>();

	// Carries the last nonzero fusion level within a rarity, filling rows that leave it at 0. For
	// example, rarity 3 rows for levels 1 to 6 with fusion levels 0,0,1,0,2,0 become 0,0,1,1,2,2,
	// and _FusionLevels[3] becomes {1→3, 2→5}.
	int FusionLevel = 0;
	foreach(CardLevel level in levels)
	{
		if (!_CardLevels.ContainsKey(level.Rarity))
		{
			_CardLevels[level.Rarity] = new Dictionary<int, CardLevel>();
			_FusionLevels[level.Rarity] = new Dictionary<int, int>();

			//for a new rarity group reset fuse level
			FusionLevel = 0;
		}

		//if fuse level was not defined in json get it from the last one defined
		if (level.FusionLevel == 0)
			level.FusionLevel = FusionLevel;
		else
			FusionLevel = level.FusionLevel;

		// A later row with the same rarity and level overwrites the earlier one.
		_CardLevels[level.Rarity][level.Level] = level;

		//put the first level of the each fusion level into our fusion level
		//lookup table
		if (level.FusionLevel > 0)
		{
			// Keeps the lowest level seen for each fusion level, so this table does not depend on
			// row order.
			if (!_FusionLevels[level.Rarity].ContainsKey(level.FusionLevel) ||
				_FusionLevels[level.Rarity][level.FusionLevel] > level.Level)
				_FusionLevels[level.Rarity][level.FusionLevel] = level.Level;
		}
	}
 
	yield return 0;
		
	StaticDataProvider<SkillType, SkillTypeMapper> skilltypeDat = new StaticDataProvider<SkillType, SkillTypeMapper>(cardData);
	// ToDictionary throws on duplicate IDs, which ends the coroutine before callback runs, so the
	// status never becomes Started.
	_SkillTypes = skilltypeDat.SelectAll().ToDictionary(e => e.SkillTypeID);
	
	yield return 0;
	
	StaticDataProvider<Card, CardMapper> cards = new StaticDataProvider<Card, CardMapper>(cardData);
	_Cards = cards.SelectAll();
	
	// If the provider returns null, the list starts empty so the extra card lists can still be
	// appended.
	if(_Cards == null)
		_Cards = new List<Card>();
	
	foreach(var data in extraCardsList)
	{
		_Cards.AddRange(new StaticDataProvider<Card, CardMapper>(data).SelectAll());
	}
	
	// Add throws on a duplicate card ID, including an ID repeated between the main data and an
	// extra list.
	_CardsDict = new Dictionary<int, Card>(_Cards.Count);
	
	ComboCardCount = 0;
	RegularCardCount = 0;
	
	foreach(Card c in _Cards)
	{
		_CardsDict.Add(c.ID, c);
		if(c.IsCombo && !c.IsCommander && !c.IsHidden)
			ComboCardCount++;
		else if(!c.IsCommander && !c.IsHidden)
			RegularCardCount++;

	}
    
	yield return 0;
	
	StaticDataProvider<CardSet, CardSetMapper> sets = new StaticDataProvider<CardSet, CardSetMapper>(cardData);
	_CardSets = sets.SelectAll().ToDictionary(e => e.ID);
	
	yield return 0;
	
	StaticDataProvider<UnitType, UnitTypeMapper> traits = new StaticDataProvider<UnitType, UnitTypeMapper>(cardData);
	_UnitTypes = traits.SelectAll().ToDictionary(e => e.ID);

	yield return 0;

	StaticDataProvider<UnitTrait, UnitTraitMapper> unitTraits = new StaticDataProvider<UnitTrait, UnitTraitMapper>(cardData);
	_UnitTraits = unitTraits.SelectAll().ToDictionary(e => e.TraitID);

	yield return 0;
		
	callback();
    }
    
    private void OnDataLoaded()
    {
	Debug.Log("cards loaded");
	
		// Other code can treat the card tables as ready only once this status is set.
		_status = TManagerStatus.Started;
    }
    
	/// <summary>
	/// Each table is replaced only when its field is present in the response, and a response
	/// without a field keeps the previous table. The cost tables are keyed by rarity. XP
	/// requirement keys are read with int.Parse, which throws on a non-numeric key.
	/// </summary>
	public override void OnAPIResponse(JSONObject json)
	{
	
		if(json.HasField("hero_store"))
			_CommanderUnlocks = json.ToJSONList<ServiceCommanderUnlockData>("hero_store").ToDictionary(x => x.ID);

		if(json.HasField("card_upgrade_costs"))
			_CardUpgradeCosts = json.ToJSONList<ServiceCardUpgradeCostData>("card_upgrade_costs").ToDictionary(x => x.Rarity);

		if(json.HasField("card_upgrade_sc_costs"))
			_CardUpgradeSoftCurrencyCosts = json.ToJSONList<ServiceCardUpgradeCostData>("card_upgrade_sc_costs").ToDictionary(x => x.Rarity);

		if(json.HasField("card_recycle_values"))
			_CardRecycleValues = json.ToJSONList<ServiceCardUpgradeCostData>("card_recycle_values").ToDictionary(x => x.Rarity);

		if (json.HasField("hero_token_requirements"))
		{
			_CommanderXPLevels = new Dictionary<int, int>();
			foreach (var item in json.GetField("hero_token_requirements").list)
			{
				_CommanderXPLevels.Add(int.Parse(item.Key), item.OwnToJSONInt(0));
			}
		}
	}
	/// <summary>
	/// Before loading this returns a new empty list. After loading it returns the stored list
	/// itself, so a caller that changes it changes the manager's list.
	/// </summary>
	public List<Card> GetAllCards() {
		return _Cards ?? new List<Card>();	
	}

	/// <summary>
	/// Builds a new list on each call. _Cards must already be loaded, because Where throws on a
	/// null source.
	/// </summary>
	public List<Card> GetAttainableCards() {
		return new List<Card>(_Cards.Where(card => {
			return !card.IsCommander && !card.IsCombo && !card.IsHidden; 
		}));
	}
	
	public List<Card> GetComboCards() {
		return new List<Card>(_Cards.Where(card => {
			return !card.IsCommander && card.IsCombo && !card.IsHidden; 
		}));
	}

	/// <summary>
	/// Needs _CommanderUnlocks, which is filled only from a hero_store response.
	/// </summary>
	public List<Card> GetAttainableCommanderCards() {
		return new List<Card>(_Cards.Where(card => {
			return card.IsCommander && _CommanderUnlocks.ContainsKey(card.ID);
		}));
	}

	/// <summary>
	/// IDs come back in dictionary enumeration order, and hidden skill types are skipped unless
	/// includeHidden is true.
	/// </summary>
	public List<string> getAllSkillIDs(bool includeHidden = false) {
		List<string> skills = new List<string>();
		
		foreach(KeyValuePair<string, SkillType> skill in _SkillTypes)
		{
			if(!includeHidden && skill.Value.Hidden)
				continue;
		
			skills.Add(skill.Key);
		}
		
		return skills;
	}

	public List<string> getAllTraitIDs() {
		List<string> traits = new List<string>();
		
		foreach(string trait in _UnitTraits.Keys)
		{
			traits.Add(trait);
		}
		return traits;
	}

	
	/// <summary>
	/// Returns null before loading and for any unknown ID.
	/// </summary>
	public Card GetCardByID(int cardID)
	{
		if (_CardsDict == null)
			return null;
		
		try
		{
			return _CardsDict[cardID];
		}
		catch(KeyNotFoundException){
			//does not exist
			return null;
		}

	}
	
	public CardLevelStats GetCardStats(int cardID, int level) {
		Card card = GetCardByID(cardID);
		
		if(card == null)
			return null;
		
		return card.getLevel(level);
	}

	/// <summary>
	/// Returns -1 when the skill type is unknown.
	/// </summary>
	public int getSkillOrder(string skillTypeID) {
		SkillType skillType = GetSkillTypeByID(skillTypeID);
		
		if(skillType == null)
			return -1;
			
		return skillType.Order;
	}

	public SkillType GetSkillTypeByID(string skillTypeID)
	{
		SkillType result;
		
		if(!_SkillTypes.TryGetValue(skillTypeID, out result))
			return null;

		return result;
	}

	public UnitTrait GetTraitByID(string traitID)
	{
		UnitTrait result;

		if (!_UnitTraits.TryGetValue(traitID, out result))
			return null;

		return result;
	}

	public UnitType GetUnitTypeByID(int unitTypeID)
	{
		UnitType result;

		if (!_UnitTypes.TryGetValue(unitTypeID, out result))
			return null;

		return result;
	}

	/// <summary>
	/// Card IDs that are not found are skipped. With ignoreInventory, each listed card with a
	/// positive quantity is added once; otherwise it is added Quantity times as the same Card
	/// reference. For example, {ID 5, Quantity 3} gives one entry with ignoreInventory and three
	/// entries without it. A zero or negative quantity adds nothing in either mode.
	/// </summary>
	public List<Card> BuildFromCardData(List<ServiceDeckCardData> cardDataList, bool ignoreInventory)
	{
		List<Card> deck = new List<Card>();

		foreach(var data in cardDataList)
		{
			Card card = GetCardByID(data.CardID);
			if(card == null)
				continue;
			
			if (ignoreInventory && (data.Quantity > 0))
				deck.Add(card);
			else
				for(int i = 0; i < data.Quantity; i++)
					deck.Add(card);
				
		}
		
		return deck;
	}
	
	public ServiceSkillData getCardSkill(int cardID, string skillID, int level) {
		Card card = GetCardByID(cardID);
		
		if(card == null)
			return null;
	
		CardLevelStats stats = card.getLevel(level);
		
		if(stats == null)
			return null;
		
		return stats.Skills.FirstOrDefault(cs => cs.SkillID == skillID);
	}
	
	/// <summary>
	/// Returns an empty string for an unknown card, level or skill. For example, Desc "heal {x}
	/// {y}" with X=2 and Y="3" becomes "Heal 2 " followed by unit type 3's name. If no unit type 3
	/// exists, {y} is removed and the trailing space is trimmed. A Y that is not numeric is
	/// inserted as it stands.
	/// </summary>
	public string getSkillDisplay(int cardID, string skillID, int level, bool shortDesc = false) {
		Card card = GetCardByID(cardID);
		SkillType skillType = GetSkillTypeByID(skillID);
		
		if(card == null || skillType == null)
		{
			Debug.LogError("unknown card and skill display. card id: " + cardID + ", skill id: " + skillID);
			return string.Empty;
		}
		
		CardLevelStats stats = card.getLevel(level);
		
		if(stats == null)
			return string.Empty;
		
		ServiceSkillData cardSkill = stats.Skills.FirstOrDefault(cs => cs.SkillID == skillID);
		
		if(cardSkill == null)
			return string.Empty;
		
		int value = cardSkill.X;
		string skillStr = shortDesc? skillType.ShortDesc : skillType.Desc;

		skillStr = skillStr.Replace("{x}", value.ToString());
		
		string typeString = cardSkill.Y;
		
		int id = 0;
		
		if(int.TryParse(typeString, out id))
		{
			UnitType trait = GetUnitTypeByID(id);
			typeString = trait != null? trait.Name : string.Empty;
		}
		
		if(typeString != string.Empty)
			skillStr = skillStr.Replace("{y}", typeString);
		else
			skillStr = skillStr.Replace("{y}", string.Empty);
		
		// A single Replace collapses each pair of spaces once, so three spaces become two. The
		// first character is then upper-cased.
		skillStr = skillStr.Replace("  ", " ").Trim();
		skillStr = skillStr.Substring(0, 1).ToUpper() + skillStr.Substring(1);
		
		return skillStr;
	}
	
	/// <summary>
	/// Unlike the card overload, this adds ImbuedValue to X and also fills {s} with the name of the
	/// skill whose ID is in S, which is "???" for an unknown ID.
	/// </summary>
	public string getSkillDisplay(ServiceSkillData skill, bool shortDesc = false) {
		SkillType skillType = GetSkillTypeByID(skill.SkillID);
		
		string skillStr = shortDesc? skillType.ShortDesc : skillType.Desc;
		
		int value = skill.X + skill.ImbuedValue;

		skillStr = skillStr.Replace("{x}", value.ToString());
		
		string typeString = skill.Y;

		int id = 0;
		
		if(int.TryParse(typeString, out id))
		{
			UnitType trait = GetUnitTypeByID(id);
			typeString = trait != null? trait.Name : string.Empty;
		}
		
		if(typeString != string.Empty)
			skillStr = skillStr.Replace("{y}", typeString);
		else
			skillStr = skillStr.Replace("{y}", string.Empty);	
			
		string nameString = skill.S;

		if(nameString != null && nameString != string.Empty)			
			skillStr = skillStr.Replace("{s}", getSkillName(nameString));
		else
			skillStr = skillStr.Replace("{s}", string.Empty);
 		
		skillStr = skillStr.Replace("  ", " ").Trim();
		skillStr = skillStr.Substring(0, 1).ToUpper() + skillStr.Substring(1);
		
		return skillStr;
	}

	/// <summary>
	/// Unknown skill IDs give "???".
	/// </summary>
	public string getSkillName(string skillID) {
		string skillName = "???";

		SkillType skillType = GetSkillTypeByID(skillID);

		if(skillType == null)
			return skillName;
			
		return skillType.Name;
	}
	
	public string getCardSkillName(ServiceSkillData cardSkill) {
	
		string skillStr = getSkillName(cardSkill.SkillID);
		
		return skillStr;
	}
	
	public string getSkillIcon(string skillID) {
		SkillType skillType = GetSkillTypeByID(skillID);
		
		if(skillType == null)
			return string.Empty;
			
		return skillType.Icon;
	}
	
	/// <summary>
	/// Set IDs of 0 or below are never visible. A positive ID must exist in _CardSets, because the
	/// indexer throws KeyNotFoundException on a missing key.
	/// </summary>
	public bool IsVisibleSet(int setID)
	{
		return setID > 0 ? _CardSets[setID].Visible : false;
	}

	/// <summary>
	/// Searches the skills on the given card's own stats rather than the manager's tables, and
	/// returns null when none match.
	/// </summary>
	public ServiceSkillData getCardSkill(ServiceCardData card, string SkillID)
	{
		return card.Stats.Skills.Find(x => x.SkillID == SkillID);
	}
	public int getCardSkillValue(ServiceCardData card, string SkillID) {
		ServiceSkillData value = getCardSkill(card, SkillID);

		return value == null ? 0 : value.X;
	}
	
	/// <summary>
	/// Returns 0 when the card, the level or the skill is not found.
	/// </summary>
	public int getCardSkillValue(int card_id, int level, string skill_id) {
	
		Card card = GetCardByID(card_id);
				
		if(card == null)
			return 0;
	
		CardLevelStats stats = card.getLevel(level);
		
		if(stats == null)
			return 0;
		
		ServiceSkillData cardSkill = stats.Skills.FirstOrDefault(cs => cs.SkillID == skill_id);
		
		if(cardSkill == null)
			return 0;
	
		return cardSkill.X;
	}
	
	public int getCardAttack(int card_id, int level) {
		CardLevelStats stats = GetCardStats(card_id, level);
		return stats != null? stats.Attack : 0;
	}
	/// <summary>
	/// Falls back to rarity 1 when the card is not found.
	/// </summary>
	public int getCardRarity(int card_id) {
		Card c = GetCardByID(card_id);
		return c ? c.Rarity : 1;
	}
	public int getCardHealth(int card_id, int level) {
		CardLevelStats stats = GetCardStats(card_id, level);
		return stats != null? stats.Health : 0;
	}
	public string getCardName(int card_id) {
		Card stats = GetCardByID(card_id);
		return stats ? stats.Name: string.Empty;
	}

	/// <summary>
	/// Indexes the dictionary directly, so an unknown ID throws KeyNotFoundException.
	/// </summary>
	public int GetMaxLevel(int CardID)
	{
		return _CardsDict[CardID].maxLevel;
	}

	/// <summary>
	/// Returns the first level of the next fusion tier, or 0 at the max level or when no next tier
	/// exists. Using the rarity 3 example: level 2 (tier 0) gives 3, level 4 (tier 1) gives 5, and
	/// level 5 (tier 2) gives 0.
	/// </summary>
	public int GetNextFusionLevel(int Rarity, int Level, int MaxLevel)
	{
		if (Level >= MaxLevel)
			return 0;

		int result;
		CardLevel card = _CardLevels[Rarity][Level];

		return _FusionLevels[Rarity].TryGetValue(card.FusionLevel + 1, out result) ? result : 0;
	}

	/// <summary>
	/// Returns the first level of the current tier, or 1 when the level is 1 or below or the tier
	/// is 0. For example, level 4 gives 3 and level 2 gives 1.
	/// </summary>
	public int GetPrevFusionLevel(int Rarity, int Level)
	{
		if (Level <= 1)
			return 1;

		CardLevel card = _CardLevels[Rarity][Level];

		if (card.FusionLevel < 1)
			return 1;

		int result;
		return _FusionLevels[Rarity].TryGetValue(card.FusionLevel, out result) ? result : 1;
	}

	public int GetFusionLevel(int Rarity, int Level)
	{
		return _CardLevels[Rarity][Level].FusionLevel;
	}

	public int GetMaxFusionLevel(int Rarity, int MaxLevel)
	{
		return _CardLevels[Rarity][MaxLevel].FusionLevel;
	}

	/// <summary>
	/// True when the current level is the last one in its tier. For example, level 2 with next tier
	/// start 3 returns true. Rarity 5 always returns false.
	/// </summary>
	public bool IsFusionReady(ServiceCardData card)
	{
		if (card.Stats.Rarity == 5)
			return false;
		return GetNextFusionLevel(card.Stats.Rarity, card.Stats.Level, card.Stats.MaxLevel) == card.Stats.Level + 1;
	}

	/// <summary>
	/// Counts levels from 1 within the current tier: level 4 gives 4 - 3 + 1 = 2, and level 2 in
	/// tier 0 gives 2 - 1 + 1 = 2.
	/// </summary>
	public int GetDisplayLevel(int Rarity, int Level)
	{
		return Level - GetPrevFusionLevel(Rarity, Level) + 1;
	}

	/// <summary>
	/// Gives the number of levels in the current tier. For example, level 4 with MaxLevel 6 gives 5
	/// - 3 = 2. At level 6 the next start is 0 and is replaced by 7, so the result is 7 - 5 = 2.
	/// </summary>
	public int GetDisplayMaxLevel(int Rarity, int Level, int MaxLevel)
	{
		int next = GetNextFusionLevel(Rarity, Level, MaxLevel);

		if (next == 0)
			next = MaxLevel + 1;

		return next - GetPrevFusionLevel(Rarity, Level);
	}

	public Color getRarityColor(int rarity) {
		switch(rarity) {
			case 1:
				return COLOR_T1;
			case 2:
				return COLOR_T2;
			case 3:
				return COLOR_T3;
			case 4:
				return COLOR_T4;
			case 5:
				return COLOR_T5;
			case 6:
				return COLOR_T6;
			case 7:
				return COLOR_T7;
		}
		
		return COLOR_T1;
	}
    /// <summary>
    /// Rarities 1 to 5 have names, and any other value gives "???".
    /// </summary>
    public string getRarityString(int rarity) {

        switch(rarity) {
            case 1:
                return "Common";
            case 2:
                return "Rare";
            case 3:
                return "Epic";
            case 4:
                return "Legendary";
            case 5:
                return "Mythic";
            case 6:
                return "???";
        }

        return "???";
    }

	/// <summary>
	/// Compares the player's PvP level with the unlock requirement, and returns false when no
	/// unlock data exists.
	/// </summary>
	public bool IsCommanderUnlocked(int CardID)
	{
		ServiceCommanderUnlockData data = GetCommanderUnlockData(CardID);

		if (data == null)
			return false;

		return (Managers.Arena.PlayerPvPData.Level >= data.PVPLevelReq);
	}

	public ServiceCommanderUnlockData GetCommanderUnlockData(int CardID)
	{
		if (_CommanderUnlocks.ContainsKey(CardID))
			return _CommanderUnlocks[CardID];
		return null;
	}

	/// <summary>
	/// Sums Costs[i] for i from currentLevel up to targetLevel - 1, where a targetLevel of 0 means
	/// one level up. Indexes past the array add nothing. For example, Costs {10,20,30} with current
	/// 1 and target 3 gives 20 + 30 = 50. An unknown rarity gives 0.
	/// </summary>
	public int GetCardUpgradeCost(int rarity, int currentLevel, int targetLevel = 0)
	{
		if (!_CardUpgradeCosts.ContainsKey(rarity))
			return 0;

		int cost = 0;

		if (targetLevel == 0)
			targetLevel = currentLevel + 1;

		for (int i = currentLevel; i < targetLevel; i++)
		{
			if (i < _CardUpgradeCosts[rarity].Costs.Length)
				cost += _CardUpgradeCosts[rarity].Costs[i];
		}

		return cost;
	}

	/// <summary>
	/// Rounds up the watt cost times the configured rate. For example, 50 watts at 0.25 gives 12.5,
	/// which becomes 13.
	/// </summary>
	public int GetInstantCardUpgradeCost(int rarity, int currentLevel, int targetLevel = 0)
	{
		var watts = GetCardUpgradeCost(rarity, currentLevel, targetLevel);

		return (int)Mathf.Ceil(watts * Managers.Player.ConfigData.InstantUpgradeHCPerWatt);
	}

	/// <summary>
	/// Uses the same summing scheme as GetCardUpgradeCost, but reads the soft-currency table.
	/// </summary>
	public int GetCardUpgradeSoftCurrencyCost(int rarity, int currentLevel, int targetLevel = 0)
	{
		if (!_CardUpgradeSoftCurrencyCosts.ContainsKey(rarity))
			return 0;

		int cost = 0;

		if (targetLevel == 0)
			targetLevel = currentLevel + 1;

		for (int i = currentLevel; i < targetLevel; i++)
		{
			if (i < _CardUpgradeSoftCurrencyCosts[rarity].Costs.Length)
				cost += _CardUpgradeSoftCurrencyCosts[rarity].Costs[i];
		}

		return cost;
	}

	/// <summary>
	/// Reads Costs[level] directly, and returns 0 for an unknown rarity or a level past the end of
	/// the array.
	/// </summary>
	public int GetCardRecycleValue(int rarity, int level)
	{
		if (!_CardRecycleValues.ContainsKey(rarity))
			return 0;

		if(level >= _CardRecycleValues[rarity].Costs.Length)
			return 0;

		return _CardRecycleValues[rarity].Costs[level];
	}

	/// <summary>
	/// Always returns 0, which makes it the fallback value in CommanderLevelMaxXP.
	/// </summary>
	public int CommanderLevelBaseXP(int Level)
	{
		return 0;
	}

	//maxed out, return base
	public int CommanderLevelMaxXP(int Level)
	{
		// Reads the requirement stored under Level + 1, so level 3 reads key 4.
		if (!_CommanderXPLevels.ContainsKey(Level + 1))
			return CommanderLevelBaseXP(Level);

		return _CommanderXPLevels[Level + 1];
	}
}
