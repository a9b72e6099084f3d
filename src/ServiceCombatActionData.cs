/*
 * Parses one combat action: the acting card, the skill or quest step, its targets and value, any
 * blocks and status changes it caused, and an optional localized message. Map chooses between a
 * quest-progress shape and a skill shape based on "quest_id". CardStatus and CardBlock search the
 * parsed lists, and ToString joins everything into one string using three private text properties.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;

public class ServiceCombatActionData : DorvaDex.Data.ServiceData
{
    public int QuestID = 0;

    /// <summary>
    /// The default constructor starts with empty lists, while the JSON constructor relies on Map to
    /// assign them.
    /// </summary>
    public ServiceCombatActionData()
    {
        Targets = new List<int>();
        Status = new List<ServiceCombatStatusData>();
        Block = new List<ServiceCombatBlockData>();
    }

    public ServiceCombatActionData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int CardUID
    {
        get;
        set;
    }

    public string SkillID
    {
        get;
        set;
    }

    public List<int> Targets
    {
        get;
        set;
    }

    public int Value
    {
        get;
        set;
    }

    public List<ServiceCombatStatusData> Status
    {
        get;
        set;
    }

    public List<ServiceCombatBlockData> Block
    {
        get;
        set;
    }

    public bool Instant
    {
        get;
        set;
    }

    public int Trample
    {
        get;
        set;
    }

    public int TrampleCardUID
    {
        get;
        set;
    }

    public string Message
    {
        get;
        set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        CardUID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "card_uid", 0);
        QuestID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "quest_id", 0);
        // A positive quest id turns the action into quest progress: SkillID becomes "quest", Value
        // comes from "progress" and the single target is "user_id". Otherwise the skill, targets
        // and value come from their own keys, with "0" as the skill fallback.
        if (QuestID > 0)
        {
            SkillID = "quest";
            Value = DorvaDex.Data.JSONUtils.ToJSONInt(json, "progress", 0);
            Targets = new List<int>();
            Targets.Add(DorvaDex.Data.JSONUtils.ToJSONInt(json, "user_id", 0));
        }
        else
        {
            SkillID = DorvaDex.Data.JSONUtils.ToJSONString(json, "skill_id", "0");
            Targets = DorvaDex.Data.JSONUtils.ToJSONIntList(json, "targets");
            Value = DorvaDex.Data.JSONUtils.ToJSONInt(json, "value", 0);
        }
        Instant = DorvaDex.Data.JSONUtils.ToJSONInt(json, "instant", 0) > 0;
        Block = DorvaDex.Data.JSONObjectExtension_ServiceData.ToJSONList<ServiceCombatBlockData>(json, "block");
        Status = DorvaDex.Data.JSONObjectExtension_ServiceData.ToJSONList<ServiceCombatStatusData>(json, "status");
        Trample = DorvaDex.Data.JSONUtils.ToJSONInt(json, "trample", 0);
        // This value comes from CardUID alone and not from the JSON. For example, CardUID 150
        // gives -1 and CardUID 42 gives -2.
        TrampleCardUID = CardUID >= 100 ? -1 : -2;

        // Message is set only when "message" exists. The lookup key is "Strings/" plus
        // "localization_key", with the raw message as the fallback; when "message" is absent,
        // Message keeps its previous value.
        if (json.HasField("message"))
        {
            string locKey = DorvaDex.Data.JSONUtils.ToJSONString(json, "localization_key", string.Empty);
			Message = LocalizationUtil.getLocalizedString("Strings/" + locKey, DorvaDex.Data.JSONUtils.ToJSONString(json, "message", string.Empty));
        }
    }

    /// <summary>
    /// Searches in order and returns the first status that matches both the card and the flag, or
    /// null when none does.
    /// </summary>
    public ServiceCombatStatusData CardStatus(int CardUID, string StatusFlag)
    {
        foreach (ServiceCombatStatusData status in Status)
        {
            if (status.CardUID == CardUID && status.StatusFlag == StatusFlag)
            {
                return status;
            }
        }
        return null;
    }

    /// <summary>
    /// Follows the same first-match rule as CardStatus, matching on the card and the skill id.
    /// </summary>
    public ServiceCombatBlockData CardBlock(int CardUID, string SkillID)
    {
        foreach (ServiceCombatBlockData block in Block)
        {
            if (block.CardUID == CardUID && block.SkillID == SkillID)
            {
                return block;
            }
        }
        return null;
    }

    string StatusText
    {
        get
        {
            string text = string.Empty;
            foreach (ServiceCombatStatusData status in Status)
            {
                text += status.ToString();
            }
            return text;
        }
    }

    string BlockText
    {
        get
        {
            string text = string.Empty;
            foreach (ServiceCombatBlockData block in Block)
            {
                text += block.ToString();
            }
            return text;
        }
    }

    /// <summary>
    /// Joins the values with no separator, so targets 3 and 12 give "312"; StatusText and BlockText
    /// likewise join each entry's ToString.
    /// </summary>
    string TargetText
    {
        get
        {
            string text = string.Empty;
            foreach (int target in Targets)
            {
                text += target.ToString();
            }
            return text;
        }
    }

    public override string ToString()
    {
        return string.Format("[ServiceCombatActionData: CardUID={0}, SkillID={1}, Targets={2}, Value={3}, Block={4}, Status={5}]", CardUID, SkillID, TargetText, Value, BlockText, StatusText);
    }
}
