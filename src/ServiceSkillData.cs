/*
 * Maps a skill entry from JSON into an ID, an integer X and strings S and Y, plus an imbued value
 * that Map resets to zero. Read-only flags built from Y sort the entry into no modifier, an IP
 * modifier or a trait modifier.
 */
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceSkillData : ServiceData
{
    public ServiceSkillData() {}
    public ServiceSkillData(JSONObject json)
    {
        Map(json);
    }

    public string SkillID { get; set; }
    public int X { get; set; }
    public string S { get; set; }
    public string Y { get; set; }
    /// <summary>
    /// False when Y is empty, "0", null or the text "null". Comparing a null string with == or !=
    /// does not throw, so the null test can come after the others.
    /// </summary>
    public bool HasModifier { get { return (Y != string.Empty) && (Y != "0") && (Y != null) && (Y != "null"); } }
    /// <summary>
    /// Only a one-character Y counts as an IP modifier. For example, Y "5" makes HasIPModifier
    /// true, and Y "ab" makes HasTraitModifier true. Short-circuiting means Y.Length is reached
    /// only once HasModifier has ruled out null.
    /// </summary>
    public bool HasIPModifier { get { return (HasModifier && (Y.Length == 1)); } }
    public bool HasTraitModifier { get { return (HasModifier && !HasIPModifier); } }
    public int ImbuedValue { get; set; }
    public bool IsImbued { get { return ImbuedValue > 0; } }


    public override void Map(JSONObject json)
    {
        base.Map(json);

        SkillID = JSONUtils.ToJSONString(json, "id", string.Empty);
        X = JSONUtils.ToJSONInt(json, "x", 0);
        S = JSONUtils.ToJSONString(json, "s", string.Empty);
        Y = JSONUtils.ToJSONString(json, "y", string.Empty);
        // ImbuedValue is not read from JSON. Remapping sets it back to 0, so IsImbued stays false
        // until a caller sets a positive value.
        ImbuedValue = 0;
    }
}
