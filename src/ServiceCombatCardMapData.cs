/*
 * Extends the card data with the per-battle state: a CardUID, an optional name override, separate
 * base stats and a status dictionary keyed by status flag. Stats holds the current values, and
 * BaseStats falls back to Stats when no base copy was set. Status is created on first access and
 * filled through SetStatus.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;
using LanviMex.Data;

public class ServiceCombatCardMapData : ServiceCardData
{
    string _Name;
    ServiceCardStatsData _BaseStats;
    Dictionary<string, ServiceCombatStatusData> _Status;

    public ServiceCombatCardMapData()
    {
    }

    /// <summary>
    /// The base constructor copies the id, level and stats. This constructor then copies the name,
    /// a new BaseStats object and a new dictionary, whose status objects are still shared with the
    /// source.
    /// </summary>
    public ServiceCombatCardMapData(ServiceCombatCardMapData data) : base(data)
    {
        CardUID = data.CardUID;
        _Name = data._Name;
        if (data._BaseStats != null)
        {
            _BaseStats = new ServiceCardStatsData(data._BaseStats);
        }
        if (data._Status != null)
        {
            _Status = new Dictionary<string, ServiceCombatStatusData>(data._Status);
        }
    }

    public ServiceCombatCardMapData(int CardUID, int CardID, int Level)
        : base(CardID, Level)
    {
        this.CardUID = CardUID;
    }

    /// <summary>
    /// Reading Stats here builds it from the card's level data, and only then is the health
    /// override applied.
    /// </summary>
    public ServiceCombatCardMapData(int CardUID, int CardID, int Level, int Health, string Name = null)
        : base(CardID, Level)
    {
        this.CardUID = CardUID;
        this.Name = Name;
        Stats.Health = Health;
    }

    public ServiceCombatCardMapData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public string Name
    {
        get
        {
            return _Name ?? Managers.Card.getCardName(CardID);
        }
        set
        {
            _Name = value;
        }
    }

    public ServiceCardStatsData BaseStats
    {
        get
        {
            return _BaseStats ?? Stats;
        }
        set
        {
            _BaseStats = value;
        }
    }

    public Dictionary<string, ServiceCombatStatusData> Status
    {
        get
        {
            if (_Status == null)
            {
                _Status = new Dictionary<string, ServiceCombatStatusData>();
            }
            return _Status;
        }
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        // The base Map reads the id, level and nested stats; Stats is then replaced by stats
        // parsed from this same object, and CardUID comes from the object's key.
        base.Map(json);
        CardUID = json.Key.ToInt();
        Stats = new ServiceCardStatsData(json);
    }

    /// <summary>
    /// A null list is ignored. A later entry replaces an earlier one with the same flag, and flags
    /// already present but missing from the list are kept.
    /// </summary>
    public void SetStatus(List<ServiceCombatStatusData> status)
    {
        if (status == null)
        {
            return;
        }
        if (_Status == null)
        {
            _Status = new Dictionary<string, ServiceCombatStatusData>();
        }
        foreach (ServiceCombatStatusData s in status)
        {
            _Status[s.StatusFlag] = s;
        }
    }

    public override string ToString()
    {
        return string.Format("[ServiceCombatCardMapData: CardUID={0}, CardID={1}]", CardUID, CardID);
    }
}
