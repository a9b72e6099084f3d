/*
 * Represents a card instance from the service, made of a card id and level plus collection flags.
 * The static card definition and the level stats are resolved only when first needed. BaseCard
 * caches the definition taken from Managers.Card, and Stats is either parsed from nested JSON or
 * built lazily from CardID and Level. Subclasses reuse CopyData and Map.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Data;

public class ServiceCardData : DorvaDex.Data.ServiceData
{
    protected Card _BaseCard;
    protected ServiceCardStatsData _Stats;

    public ServiceCardData()
    {
    }

    public ServiceCardData(ServiceCardData data)
    {
        CopyData(data);
    }

    public ServiceCardData(int CardID, int Level = 1)
    {
        this.CardID = CardID;
        this.Level = Level;
    }

    public ServiceCardData(Card card, int level)
    {
        CardID = card.ID;
        Level = level;
    }

    public ServiceCardData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int CardID
    {
        get;
        set;
    }

    public int CardUID
    {
        get;
        set;
    }

    public int UnitIndex
    {
        get;
        set;
    }

    public int Level
    {
        get;
        set;
    }

    public int MaxLevel
    {
        get
        {
            return BaseCard.maxLevel;
        }
    }

    public bool IsUncrafted
    {
        get;
        set;
    }

    public int Fragments
    {
        get;
        set;
    }

    public bool IsReadyToUpgrade
    {
        get;
        set;
    }

    public List<ServiceCallToActionData> WhereToFind
    {
        get;
        set;
    }

    /// <summary>
    /// Fetches the definition again when nothing is cached or when CardID no longer matches the
    /// cached card, so assigning a new CardID is enough to switch definitions.
    /// </summary>
    public Card BaseCard
    {
        get
        {
            if (_BaseCard == null || _BaseCard.ID != CardID)
            {
                _BaseCard = Managers.Card.GetCardByID(CardID);
            }
            return _BaseCard;
        }
    }

    /// <summary>
    /// Stats is built from CardID and Level only on the first read while it is null. If Level
    /// changes afterwards, the old stats remain until Stats is set to null or replaced.
    /// </summary>
    public ServiceCardStatsData Stats
    {
        get
        {
            if (_Stats == null)
            {
                _Stats = new ServiceCardStatsData(CardID, Level);
            }
            return _Stats;
        }
        set
        {
            _Stats = value;
        }
    }

    /// <summary>
    /// True for ids 1000 through 9999: for example, 2500 gives true and 12500 gives false.
    /// </summary>
    public bool IsCommander
    {
        get
        {
            return CardID >= 1000 && CardID < 10000;
        }
    }

    public bool IsUpgradeBoost
    {
        get
        {
            return BaseCard.CardSet == 9000;
        }
    }

    /// <summary>
    /// Tests the thousands digit of the id. For example, 14200 % 10000 = 4200, and 4200 / 1000 = 4,
    /// so the result is true.
    /// </summary>
    public bool IsDefenseCard
    {
        get
        {
            return ((CardID % 10000) / 1000) == 4;
        }
    }

    /// <summary>
    /// Copies the id and the level and builds a new stats object from the source's stats.
    /// IsUncrafted and Fragments are reset rather than copied, and CardUID, UnitIndex and
    /// WhereToFind are left untouched.
    /// </summary>
    protected void CopyData(ServiceCardData data)
    {
        CardID = data.CardID;
        Level = data.Level;
        if (data._Stats != null)
        {
            _Stats = new ServiceCardStatsData(data._Stats);
        }
        IsUncrafted = false;
        Fragments = 0;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        CardID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "unit_id", 0);
        Level = DorvaDex.Data.JSONUtils.ToJSONInt(json, "level", 1);
        // The nested stats take the outer "unit_id" as their CardID. When there is no "stats"
        // field, any earlier stats are dropped so that the lazy getter rebuilds them.
        if (json.HasField("stats"))
        {
            _Stats = new ServiceCardStatsData(json.GetField("stats"));
            _Stats.CardID = CardID;
        }
        else 
        {
            _Stats = null;
        }
    }
}
