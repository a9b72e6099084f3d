/*
 * Plain display record for one stat: a name, the current and optional next value as strings, an
 * optional icon and colours. It is built directly by its two constructors, and Map is not
 * overridden.
 */
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStatData : ServiceData
{
    public string name;
    public string val;
    public string nextVal;
    public string icon;
    public Color color;
    /// <summary>
    /// Both constructors set valueColor to white again. The fields color, skill_id, isLocked and
    /// desc are left for callers to assign after construction.
    /// </summary>
    public Color valueColor = Color.white;
    public string skill_id;
    public bool isLocked = false;
    public string desc;

    public ServiceStatData(string name, string val)
    {
        this.name = name;
        this.val = val;
        this.nextVal = null;
        this.valueColor = Color.white;
    }
    public ServiceStatData(string name, string val, string nextVal, string icon = null)
    {
        this.name = name;
        this.val = val;
        this.nextVal = nextVal;
        this.icon = icon;
        this.valueColor = Color.white;
    }
}
