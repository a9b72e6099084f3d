/*
 * Parses one battleground effect: an id, a localized name and description, an icon string and the
 * skill it applies. After Map runs, Effect is never null, because an empty ServiceSkillData is the
 * last fallback.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;

public class ServiceCombatBattlegroundEffectData : DorvaDex.Data.ServiceData
{
    public ServiceCombatBattlegroundEffectData()
    {
    }

    public ServiceCombatBattlegroundEffectData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int EffectID
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public string Description
    {
        get;
        set;
    }

    public string Icon
    {
        get;
        set;
    }

    public ServiceSkillData Effect
    {
        get;
        set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        // A zero or missing "id" falls back to "bg_effect", and the localization keys below use
        // whichever id results; for example, 7 gives "Strings/battleground_effect_7_name".
        EffectID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "id", 0);
        if (EffectID == 0)
        {
            EffectID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "bg_effect", 0);
        }
        Name = LocalizationUtil.getLocalizedString("Strings/battleground_effect_" + EffectID + "_name", DorvaDex.Data.JSONUtils.ToJSONString(json, "name", string.Empty));
        Description = LocalizationUtil.getLocalizedString("Strings/battleground_effect_" + EffectID + "_desc", DorvaDex.Data.JSONUtils.ToJSONString(json, "desc", string.Empty));
        Icon = DorvaDex.Data.JSONUtils.ToJSONString(json, "web_picture", string.Empty);
        // A "skill" object takes priority. Otherwise only the first entry of the "add_skill" list
        // is used, and an empty list leaves Effect to the null check below.
        if (json.HasField("effect"))
        {
            if (json.GetField("effect").HasField("skill"))
            {
                Effect = new ServiceSkillData(json.GetField("effect").GetField("skill"));
            }
            else if (json.GetField("effect").HasField("add_skill"))
            {
                List<ServiceSkillData> skills = json.GetField("effect").ToJSONList<ServiceSkillData>("add_skill");
                if (skills.Count > 0)
                {
                    Effect = skills[0];
                }
            }
        }
        if (Effect == null)
        {
            Effect = new ServiceSkillData(); //  Fix for the boon level 1 where the effect contains none
        }
    }

    /// <summary>
    /// Returns an empty string instead of describing the effect.
    /// </summary>
    public override string ToString()
    {
        return string.Empty;
    }
}
