/*
 * Holds the current battle as delivered in server responses and forwards the player's card plays,
 * skips and forfeits to the service as coroutines. Startup seeds the cached previous battle and
 * the battleground effects from the last initialization response. OnAPIResponse then replaces the
 * battle data whenever a response carries it, clears the cached battle, and broadcasts either an
 * update or a start depending on whether the battle ID changed. The card, combo and effect lookups
 * read straight from that latest data, so they depend on a response having arrived first.
 */
using LanviMex.Data;
using DorvaDex;
using DorvaDex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombatManager : GameManager
{
    public TCombatType CombatType;

    /// <summary>
    /// The current data for the battle.
    /// </summary>
    public ServiceCombatData CombatData { get; private set; }

    /// <summary>
    /// Previous battle data that is cached so it can be resumed.
    /// </summary>
    public ServiceCombatData PrevBattleData { get; private set; }

    public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects { get; private set; }

    public override void Startup()
    {
        PrevBattleData = Managers.Initialization.LastResponse.PrevBattleData;
        BattlegroundEffects = Managers.Initialization.LastResponse.BattlegroundEffects;
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    public override void OnAPIResponse(JSONObject json)
    {
        if (json.HasField("battle_data"))
        {
            // With no battle loaded the comparison uses 0, so the first battle data received
            // counts as a new battle unless its own ID is also 0.
            long currentBattleId = CombatData == null ? 0 : CombatData.BattleID;
            CombatData = json.ToJSONValue<ServiceCombatData>("battle_data");
            // Any fresh battle data discards the cached previous battle, after which
            // ResumePreviousBattle can no longer restore it.
            PrevBattleData = null;

            // An unchanged ID means the same battle is continuing, while a different ID (for
            // example 0 before and 512 now) announces a new one.
            if (CombatData.BattleID == currentBattleId)
                Messenger<ServiceCombatData>.Broadcast("COMBAT_UPDATED", CombatData);
            else
                Messenger<ServiceCombatData>.Broadcast("COMBAT_STARTED", CombatData);
        }

        if(json.HasField("battleground_effect_data"))
        {
            // The whole effect list is replaced, not merged with the earlier one.
            BattlegroundEffects = json.ToJSONList<ServiceCombatBattlegroundEffectData>("battleground_effect_data");
        }
    }

    public ServiceCombatBattlegroundEffectData GetBattlegroundEffect(int EffectID)
    {
        // Returns null when no effect has that ID.
        return BattlegroundEffects.FirstOrDefault(x => x.EffectID == EffectID);
    }

    public ServiceCombatCardMapData GetCombatCardData(int cardUID)
    {
        // Linear search of the card map by unique ID, returning null when no card matches.
        foreach (var card in CombatData.CardMap)
        {
            if (card.CardUID == cardUID)
                return card;
        }

        return null;
    }

    public void ResumePreviousBattle()
    {
        // Makes the cached battle current and clears the cache, so a second call leaves both
        // properties null.
        CombatData = PrevBattleData;
        PrevBattleData = null;
    }

    public ServiceComboCardData GetComboResult(int Card1UID, int Card2UID)
    {
        foreach (var combo in CombatData.AvailableCombos)
        {
            // The order of the two cards is ignored, so (5, 9) matches a combo stored as 9 and 5.
            // Field combos are searched before hand combos, so a pair present in both returns the
            // field entry.
            if ((combo.ComboCard1UID == Card1UID && combo.ComboCard2UID == Card2UID) || (combo.ComboCard1UID == Card2UID && combo.ComboCard2UID == Card1UID))
                return combo;
        }

        foreach (var combo in CombatData.AvailableHandCombos)
        {
            if ((combo.ComboCard1UID == Card1UID && combo.ComboCard2UID == Card2UID) || (combo.ComboCard1UID == Card2UID && combo.ComboCard2UID == Card1UID))
                return combo;
        }

        return null;
    }

    public ServiceComboCardData GetBestComboResultForCard(int cardUID)
    {
        ServiceComboCardData result = null;

        // Only AvailableCombos is searched. Because the maximum starts at zero, combos with power
        // 0 or less are never chosen and the result is null. On equal power the first combo found
        // is kept.
        int MaxPower = 0;
        foreach (var combo in CombatData.AvailableCombos)
        {
            if (combo.ComboCard1UID == cardUID || combo.ComboCard2UID == cardUID)
            {
                if (combo.Stats.Power > MaxPower)
                {
                    result = combo;
                    MaxPower = combo.Stats.Power;
                }
            }
        }


        return result;
    }

    public void PlayCard(int cardUID, int cardUID2, Action<PlayCardResponse> callback = null)
    {
        // A lone card given in the second position is moved to the first, so (0, 42) is sent as
        // (42, 0).
        if (cardUID == 0)
        {
            cardUID = cardUID2;
            cardUID2 = 0;
        }

        // The player setting picks which service call is made. Both calls receive the same host
        // ID, battle ID and card UIDs.
        if (Managers.Player.UsingBattlefieldCombos)
            StartCoroutine(Service.PlayCard_BattlefieldCombos(CombatData.HostID, CombatData.BattleID, cardUID, cardUID2, callback));
        else
            StartCoroutine(Service.PlayCard(CombatData.HostID, CombatData.BattleID, cardUID, cardUID2, callback));
    }

    public void SkipPlayCard(Action<PlayCardResponse> callback = null)
    {
        // Uses the current battle's host and battle IDs, so it needs battle data to be loaded.
        StartCoroutine(Service.SkipPlayCard(CombatData.HostID, CombatData.BattleID, callback));
    }

    public void ForfeitBattle(Action<PlayCardResponse> callback)
    {
        // Unlike playing or skipping, no battle identifiers are passed.
        StartCoroutine(Service.ForfeitBattle(callback));
    }
}
