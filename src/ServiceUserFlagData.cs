/*
 * Holds the player's settings flags and fills them from a JSONObject, with music, sound and
 * high-quality effects on and the autopilot, autocombo and autodeck toggles off when their keys
 * are absent.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceUserFlagData : ServiceData
{
	/// <summary>
	/// The parameterless constructor turns music and sound on; the JSON constructor relies on the
	/// true fallbacks in Map instead.
	/// </summary>
	public ServiceUserFlagData() { MusicOn = SoundOn = true; }
	public ServiceUserFlagData(JSONObject json) { Map(json); }

    #region Properties

    public bool MusicOn { get; set; }
    public bool SoundOn { get; set; }

    public int Tutorial { get; set; }

    public bool AutoPilotOn { get; set; }
    public bool AutoComboOn { get; set; }
    public bool AutoDeckOn { get; set; }
    public bool HighQualityVfxOn { get; set; }
    
    public int Speed { get; set; }

    public bool ShowFilters { get; set; }
    public bool ShowMissions { get; set; }

    #endregion

    public override void Map(JSONObject json)
    {
        base.Map(json);

        MusicOn = json.ToJSONBool("music", true);
        SoundOn = json.ToJSONBool("sound", true);
        Tutorial = json.ToJSONInt("tutorial");
        AutoPilotOn = json.ToJSONBool("autopilot", false);
        Speed = json.ToJSONInt("speed");
        AutoComboOn = json.ToJSONBool("autocombo", false);
        AutoDeckOn = json.ToJSONBool("autodeck", false);
        HighQualityVfxOn = json.ToJSONBool("high_quality_vfx", true);
    }
}
