/*
 * Holds a card's combat stats: id, health, attack, level, power and skills, with rarity and max
 * level cached and filled in lazily. An instance comes from JSON through Map, from a card's level
 * table, or as a copy of another instance. Display and fusion levels are not stored; on each read
 * they are worked out by Managers.Card from Rarity, Level and MaxLevel.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceCardStatsData : DorvaDex.Data.ServiceData
{
    int _rarity;
    int _maxLevel;

    public ServiceCardStatsData()
    {
        Skills = new List<ServiceSkillData>();
    }

    /// <summary>
    /// Copies every value, including the cached rarity and max level. The skill list is a new list
    /// holding the same ServiceSkillData objects, so adding or removing skills leaves the source
    /// unchanged, but editing a skill changes it in both.
    /// </summary>
    public ServiceCardStatsData(ServiceCardStatsData data)
    {
        CardID = data.CardID;
        Health = data.Health;
        Attack = data.Attack;
        Level = data.Level;
        Power = data.Power;
        _rarity = data._rarity;
        _maxLevel = data._maxLevel;
        Skills = new List<ServiceSkillData>(data.Skills);
    }

    /// <summary>
    /// Looks up the card and its stats at the given level through Managers.Card. Power, rarity and
    /// max level are left at 0, so the lazy getters fetch the last two later.
    /// </summary>
    public ServiceCardStatsData(int CardID, int Level)
    {
        this.CardID = CardID;
        LanviMex.Data.CardLevelStats clevel = Managers.Card.GetCardByID(CardID).getLevel(Level);
        Skills = new List<ServiceSkillData>();
        Health = clevel.Health;
        Attack = clevel.Attack;
        this.Level = Level;
        Skills = clevel.Skills;
    }

    public ServiceCardStatsData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int CardID
    {
        get;
        set;
    }

    public int Health
    {
        get;
        set;
    }

    public int Attack
    {
        get;
        set;
    }

    public int Level
    {
        get;
        set;
    }

    public int Power
    {
        get;
        set;
    }

    /// <summary>
    /// Zero means the rarity is not known yet, so the first read looks it up from the card and
    /// caches it. For example, JSON without "rarity" maps 0, and the getter then fetches the value
    /// once.
    /// </summary>
    public int Rarity
    {
        get 
        {
            if (_rarity == 0)
            {
                _rarity = Managers.Card.GetCardByID(CardID).Rarity;
            }
            return _rarity;
        }
        set
        {
            _rarity = value;
        }
    }

    /// <summary>
    /// Follows the same lazy rule as Rarity. Because it has no setter, it can only be filled by
    /// Map, by the copy constructor or by this lookup.
    /// </summary>
    public int MaxLevel
    {
        get
        {
            if (_maxLevel == 0)
            {
                _maxLevel = Managers.Card.GetCardByID(CardID).maxLevel;
            }
            return _maxLevel;
        }
    }

    public int DisplayLevel
    {
        get
        {
            return Managers.Card.GetDisplayLevel(Rarity, Level); ;
        }
    }

    public int DisplayMaxLevel
    {
        get
        {
            return Managers.Card.GetDisplayMaxLevel(Rarity, Level, MaxLevel);
        }
    }

    public int FusionLevel
    {
        get
        {
            return Managers.Card.GetFusionLevel(Rarity, Level);
        }
    }

    public int MaxFusionLevel
    {
        get
        {
            return Managers.Card.GetMaxFusionLevel(Rarity, MaxLevel);
        }
    }

    public List<ServiceSkillData> Skills
    {
        get;
        private set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        CardID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "unit_id", 0);
        Health = DorvaDex.Data.JSONUtils.ToJSONInt(json, "health", 0);
        Attack = DorvaDex.Data.JSONUtils.ToJSONInt(json, "attack", 0);
        Level = DorvaDex.Data.JSONUtils.ToJSONInt(json, "level", 1);
        Power = DorvaDex.Data.JSONUtils.ToJSONInt(json, "power", 0);
        _rarity = DorvaDex.Data.JSONUtils.ToJSONInt(json, "rarity", 0);
        _maxLevel = DorvaDex.Data.JSONUtils.ToJSONInt(json, "max_level", 0);
        Skills = DorvaDex.Data.JSONObjectExtension_ServiceData.ToJSONList<ServiceSkillData>(json, "skills");
    }

    /// <summary>
    /// Replaces the skills, attack and health with the values passed in. Rarity changes only when a
    /// positive value is given, and Level and Power keep their current values.
    /// </summary>
    public void UpdateOnBattleResume(int baseAttack, int baseHealth, int baseRarity, List<ServiceSkillData> newSkills)
    {
        Skills = newSkills;
        Attack = baseAttack;
        Health = baseHealth;
        if (baseRarity > 0)
        {
            _rarity = baseRarity;
        }
    }
}
