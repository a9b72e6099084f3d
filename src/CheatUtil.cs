/*
 * Holds static debug settings: the VFX test name and the combat debug scene name are stored in
 * PlayerPrefs under their key constants, while CardID and IsPlayerTurn live only in memory for the
 * session.
 */
using UnityEngine;

public class CheatUtil {
	
	public const string key_vfxNameForTesting = "vfxNameForTesting";
	public static string VFXNameForTesting {
		// Returns an empty string until a value has been stored.
		get { return PlayerPrefs.GetString(key_vfxNameForTesting, string.Empty); }
		set { PlayerPrefs.SetString(key_vfxNameForTesting, value); }
	}
	
	public const string key_CombatDebugEnabled = "CombatDebugEnabled";
	public static bool CombatDebugEnabled {
		get { return false; }
		set { }
	}

    public const string key_CombatDebugSceneName = "CombatDebugSceneName";
    public static string CombatDebugSceneName {
        get { return PlayerPrefs.GetString(key_CombatDebugSceneName, string.Empty); }
        set { PlayerPrefs.SetString(key_CombatDebugSceneName, value); }
    }

    public static int CardID { get; set; }

    public static bool IsPlayerTurn { get; set; }
}
