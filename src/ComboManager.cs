/*
 * Loads the static combo catalog, tracks which combos the player owns and which are being
 * researched, and sends research requests. Startup hands the raw "combos" data to LoadData, which
 * keeps only combos whose start time has passed and marks the manager started one frame later.
 * OnAPIResponse replaces the owned-combo inventory and the rarity-to-duration table whenever a
 * response carries them. Research state is not stored here. Every research query scans the
 * player's task list for research-type tasks, matching by slot or by card pair in either order.
 * The methods that change research resolve a slot to a task index and call the service through a
 * coroutine.
 */
using DorvaDex;
using DorvaDex.Data;
using LanviMex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[AddComponentMenu("Tyrant/Managers/Combo Manager")]
public class ComboManager : GameManager
{
    // Private
    private List<Combo> _Combos;
    /// <summary>
    /// Owned combos as reported by the server. The list is null until the first "user_combos"
    /// response, and the inventory checks treat that as owning nothing.
    /// </summary>
    private List<ServiceComboCardData> _ComboInventory;
    private StaticDataProvider<Combo, ComboMapper> _ComboDS;
    /// <summary>
    /// Research durations keyed by card rarity, filled from "research_times". It stays null until
    /// that field is received.
    /// </summary>
    private Dictionary<int, int> ResearchTimes;

    // Public
    public int ComboCount { get; private set; }
    /// <summary>
    /// Counts the entries in the inventory list as received, without checking them against the
    /// catalog.
    /// </summary>
    public int ResearchedComboCount { get; private set; }

    public override void Startup()
    {
        Messenger<string>.Broadcast("LOADING_EVENT", "Loading combo data...");
        // The manager stays unstarted until LoadData finishes and calls OnDataLoaded.
        StartCoroutine(LoadData(AbstractManagers.Data.GetData("combos"), OnDataLoaded));
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    IEnumerator LoadData(string comboData, Action callback)
    {
        Debug.Log("combo data starting to load...");

        _ComboDS = new StaticDataProvider<Combo, ComboMapper>(comboData);
        _Combos = _ComboDS.SelectAll() ?? new List<Combo>();
        // This filter runs only at load, so a combo whose start time passes later is not added to
        // the list.
        _Combos = _Combos.Where(x => x.startTime <= AbstractManagers.GameTime.seconds).ToList();
        ComboCount = _Combos.Count;

        Debug.Log(_Combos.Count + " combos loaded");

        // Waits one frame before the callback, so the Started status is set on a later frame than
        // Startup.
        yield return 0;

        callback();
    }

    private void OnDataLoaded()
    {
        Debug.Log("combos loaded");
        _status = TManagerStatus.Started;
    }

    public override void OnAPIResponse(JSONObject json)
    {
        if (json.HasField("user_combos"))
        {
            UpdateComboInventory(json.ToJSONList<ServiceComboCardData>("user_combos"));
        }

        if(json.HasField("research_times"))
        {
            // The table is rebuilt from scratch on each response, and keys that do not parse as
            // integers are skipped.
            ResearchTimes = new Dictionary<int, int>();

            foreach (var timeRes in json.GetField("research_times").list)
            {
                int cardRarity;
                if (Int32.TryParse(timeRes.Key, out cardRarity))
                    ResearchTimes.Add(cardRarity, timeRes.OwnToJSONInt());
            }
        }
    }

    public List<Combo> GetAllCombos()
    {
        // Never returns null, unlike the lookups below, which return null before the catalog
        // loads.
        return _Combos ?? new List<Combo>();
    }

    public List<Combo> GetCombosByResultCardID(int cardID, bool inventoryOnly = false)
    {
        if (_Combos == null)
            return null;

        List<Combo> results = new List<Combo>();
        foreach(var combo in _Combos)
        {
            if(cardID == combo.resultCardID)
            {
                // When inventoryOnly is false every matching combo is included. When it is true,
                // only combos whose exact pair is owned are included.
                if (!inventoryOnly || IsComboInInventory(combo))
                    results.Add(combo);
            }
        }

        return results;
    }

    public List<Combo> GetCombosByComboCardID(int cardID, bool inventoryOnly = false)
    {
        if (_Combos == null)
            return null;

        List<Combo> results = new List<Combo>();
        foreach (var combo in _Combos)
        {
            if (cardID == combo.comboCard1ID || cardID == combo.comboCard2ID)
            {
                if (!inventoryOnly || IsComboInInventory(combo))
                {
                    // Combos whose result card is hidden are left out here, although
                    // GetCombosByResultCardID still returns them.
                    if (!Managers.Card.GetCardByID(combo.resultCardID).IsHidden)
                        results.Add(combo);
                }
                   
            }
        }

        return results;
    }

    public Combo GetComboResult(int card1ID, int card2ID)
    {
        if (_Combos == null)
            return null;

        foreach (var combo in _Combos)
        {
            // Pair order is ignored, and the first catalog match wins.
            if ((card1ID == combo.comboCard1ID && card2ID == combo.comboCard2ID) || (card1ID == combo.comboCard2ID && card2ID == combo.comboCard1ID))
                return combo;
        }

        return null;
    }

    public void UpdateComboInventory(List<ServiceComboCardData> combos)
    {
        // A null input becomes an empty list so that the count and the checks still work. The
        // broadcast lets listeners refresh.
        _ComboInventory = combos ?? new List<ServiceComboCardData>();
        ResearchedComboCount = _ComboInventory.Count;
        Messenger.Broadcast("COMBO_INVENTORY_UPDATED");
    }

    public bool IsComboInInventory(int CardID)
    {
        if (_ComboInventory == null)
            return false;

        // Compares only the result card ID, not the pair that produced it.
        return _ComboInventory.FirstOrDefault(x => x.CardID == CardID) != null;
    }

    public bool IsComboInInventory(Combo combo)
    {
        if (_ComboInventory == null)
            return false;

        foreach (var card in _ComboInventory)
        {
            if(card.CardID == combo.resultCardID)
            {
                // An owned entry counts only if its result card and both ingredient cards match,
                // in either order. Owning the same result through another pair does not count.
                if ((card.ComboCard1ID == combo.comboCard1ID && card.ComboCard2ID == combo.comboCard2ID) || (card.ComboCard2ID == combo.comboCard1ID && card.ComboCard1ID == combo.comboCard2ID))
                    return true;
            }
        }

        return false;
    }

    public ServiceCardData GetComboResultCard(Combo combo)
    {
        if (_ComboInventory == null)
            return null;

        foreach (var card in _ComboInventory)
        {
            // Only the result card ID is compared, so this returns the first owned entry with that
            // result even if it came from a different pair.
            if (card.CardID == combo.resultCardID)
                return card;
        }

        return null;
    }

    public bool IsComboAvailable(int card1ID, int card2ID)
    {
        return GetComboResult(card1ID, card2ID) != null;
    }

    public bool IsComboLearned(int card1ID, int card2ID)
    {
        Combo combo = GetComboResult(card1ID, card2ID);

        if (combo == null)
            return false;

        // A combo counts as learned when it is owned or currently being researched.
        return IsComboInInventory(combo) || IsResearchingCombo(combo);
    }

    public Dictionary<int, Combo> GetResearchedCombos()
    {
        Dictionary<int, Combo> results = new Dictionary<int, Combo>();

        // The dictionary stays empty until the managers are ready. It is keyed by task slot, and a
        // value is null when a task's card pair matches no catalog combo.
        if (AbstractManagers.IsReady)
        {
            foreach (var task in Managers.Player.taskData)
            {
                if (task.Type == ServiceUserTaskData.TYPE_RESEARCH)
                    results.Add(task.Slot, GetComboResult(task.TaskID1, task.TaskID2));
            }
        }

        return results;
    }

    public Combo GetResearchedCombo(int slotIndex)
    {
        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
                return GetComboResult(task.TaskID1, task.TaskID2);
        }

        return null;
    }

    public int GetResearchTimeLeft(int slotIndex)
    {
        int timeLeft = 0;

        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
            {
                // End time minus current game time. A finished task yields a negative value that
                // is clamped to 0 below, so an end of 1000 at time 1200 gives 0. An empty slot
                // also gives 0.
                timeLeft = (int)(task.EndTime - AbstractManagers.GameTime.seconds );
                break;
            }
        }

        return timeLeft > 0 ? timeLeft : 0;
    }

    public bool IsResearchingCombo(Combo combo)
    {
        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH)
            {
                if ((task.TaskID1 == combo.comboCard1ID && task.TaskID2 == combo.comboCard2ID) || (task.TaskID2 == combo.comboCard1ID && task.TaskID1 == combo.comboCard2ID))
                    return true;
            }
        }

        return false;
    }

    public int ResearchSlotsAvailable()
    {
        // Maximum slots minus research tasks in progress, so 3 slots with 1 task leaves 2.
        return Managers.Player.MaxResearchSlots - Managers.Player.taskData.Where(x => x.Type == ServiceUserTaskData.TYPE_RESEARCH).Count();
    }

    public bool IsResearchAvailable(int cardID)
    {
        List<Combo> combos = GetCombosByComboCardID(cardID);

        foreach (var combo in combos)
        {
            if(IsResearchAvailable(combo))
            {
                // The other ingredient is whichever card of the pair is not cardID. Research is
                // reported as available only when the player also holds that card.
                var otherCardID = (cardID == combo.comboCard1ID) ? combo.comboCard2ID : combo.comboCard1ID;

                //has second card which is required for research
                if (Managers.Deck.IsCardInInventory(otherCardID))
                    return true;
            }
        }

        return false;
    }

    public bool IsResearchAvailable(Combo combo)
    {
        // A combo can be researched when it is neither owned nor already in research.
        return !IsComboInInventory(combo) && !IsResearchingCombo(combo);
    }

    public bool IsResearchAvailable()
    {
        foreach(var combo in _Combos)
        {
            if (IsResearchAvailable(combo))
                return true;
        }

        return false;
    }

    public float GetResearchTime(Combo combo)
    {
        // The two rarities are averaged and rounded up, so rarities 2 and 3 give 2.5 and then 3.
        // That value is the key into the configured times.
        int avgRarity = Mathf.CeilToInt((Managers.Card.getCardRarity(combo.comboCard1ID) + Managers.Card.getCardRarity(combo.comboCard2ID)) * 0.5f);
        // The default of 60 * 60 is used when the table is missing or has no entry for that
        // rarity.
        int researchTime = 60 * 60;
        int configuredTime;

        if (ResearchTimes != null && ResearchTimes.TryGetValue(avgRarity, out configuredTime))
            researchTime = configuredTime;

        return researchTime;
    }

    public void StartResearch(int Card1ID, int Card2ID, int SlotIndex, Action<ResearchComboResponse> callback)
    {
        // Sends the card pair and slot as given, with no local check of free slots or whether the
        // combo is already known.
        StartCoroutine(Service.ResearchCombo(Card1ID, Card2ID, SlotIndex, callback));
    }

    public void InstantResearch(int Card1ID, int Card2ID, int SlotIndex, Action<CompleteResearchResponse> callback)
    {
        StartCoroutine(Service.InstantResearchCombo(Card1ID, Card2ID, SlotIndex, callback));
    }

    public void CompleteResearch(int slotIndex, Action<CompleteResearchResponse> callback)
    {
        // A value of -1 means the slot holds no research task. In that case no request is sent and
        // the callback is never invoked.
        int UserTaskID = -1;
        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
            {
                UserTaskID = task.Index;
                break;
            }
        }

        if(UserTaskID != -1)
        {
            StartCoroutine(Service.CompleteResearch(UserTaskID, callback));
        }
    }

    public void TutorialRushResearch(int slotIndex, Action<RushComboResearchResponse> callback)
    {
        // Same slot-to-task lookup as CompleteResearch. Nothing is sent when the slot holds no
        // research task.
        int UserTaskID = -1;
        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
            {
                UserTaskID = task.Index;
                break;
            }
        }

        if (UserTaskID != -1)
        {
            StartCoroutine(Service.TutorialRushResearch(UserTaskID, callback));
        }
    }

    public void RushResearch(int slotIndex, Action<RushComboResearchResponse> callback)
    {
        // Same slot-to-task lookup. An empty slot sends nothing and leaves the callback uncalled.
        int UserTaskID = -1;
        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
            {
                UserTaskID = task.Index;
                break;
            }
        }

        if (UserTaskID != -1)
        {
            StartCoroutine(Service.RushResearch(UserTaskID, callback));
        }
    }

    public void AdRushResearch(int slotIndex, Action<AdRushResearchResponse> callback)
    {
        // Same slot-to-task lookup as the other rush calls, sending nothing when no research task
        // occupies the slot.
        int UserTaskID = -1;
        foreach (var task in Managers.Player.taskData)
        {
            if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
            {
                UserTaskID = task.Index;
                break;
            }
        }

        if (UserTaskID != -1)
        {
            StartCoroutine(Service.AdRushResearch(UserTaskID, callback));
        }
    }
}
