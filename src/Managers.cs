/*
 * Central registry of game managers: each one is a static property with a public getter and a
 * private setter, tagged with the Manager attribute. The early managers carry an InitStageArg
 * stage number, later ones take the attribute's default, and IAP names a custom hookup method that
 * supplies its instance. The class also fills in the platform login hooks and keeps its game
 * object alive across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using DorvaDex.Data;
using DorvaDex;
using LanviMex.Data;
using LanviMex.Utils;
using Synodex;

[AddComponentMenu("Tyrant/Managers/Managers")]
public class Managers : AbstractManagers
{
	#region Instances

	[Manager(InitStageArg = 0)]
	public static AppManager App { get; private set; }
	[Manager(InitStageArg = 0)]
	public static ScreenManager Screen { get; private set; }
	[Manager(InitStageArg = 0)]
	public static PopupManager Popup { get; private set; }
	[Manager(InitStageArg = 0)]
	public static AnalyticsManager Analytics { get; private set; }

	[Manager(InitStageArg = 1)]
	public static AuthenticationManager Authentication { get; private set; }

	[Manager(InitStageArg = 3)]
	public static SteamScript Steam { get; private set; }
	
	[Manager(InitStageArg = 4)]
	public static InitializationManager Initialization { get; private set; }

	
	[Manager(InitStageArg = 6)]
	public static CardManager Card { get; private set; }
	[Manager(InitStageArg = 7)]
	public static PlayerManager Player { get; private set; }
	[Manager(InitStageArg = 8)]
	public static ComboManager Combo { get; private set; }
	[Manager(InitStageArg = 9)]
	public static AssetBundleManager Assets { get; private set; }

	/// <summary>
	/// From here on no InitStageArg is given, so these managers take the attribute's default.
	/// </summary>
	[Manager()]
	public static SupersonicManager Supersonic { get; private set; }

	[Manager()]
	public static ItemManager Items { get; private set; }
	[Manager()]
	public static AchievementManager Achievement { get; private set; }
	[Manager()]
	public static ArenaManager Arena { get; private set; }
	[Manager()]
	public static AudioManager Audio { get; private set; }
	[Manager()]
	public static CombatManager Combat { get; private set; }
	[Manager()]
	public static DeckManager Deck { get; private set; }
	[Manager()]
	public static LTEManager Events { get; private set; }
	[Manager()]
	public static GuildManager Guild { get; private set; }
	/// <summary>
	/// CustomHookup names InitPlatformPurchaseManager below, which returns the IAPDroidManager
	/// component on this object as the purchase manager.
	/// </summary>
	[Manager(CustomHookup = "InitPlatformPurchaseManager")]
	public static IPurchaseManager IAP { get; private set; }
	[Manager()]
	public static MissionManager Mission { get; private set; }
	[Manager()]
	public static NotificationManager Notification { get; private set; }
	[Manager()]
	public static SpriteManager Sprite { get; private set; }
	[Manager()]
	public static StoreManager Store { get; private set; }
	[Manager()]
	public static TutorialManager Tutorial { get; private set; }

	[Manager()]
	public static ChallengeManager Challenge {
		get;
		private set;
	}

	[Manager()]
	public static GuildWarManager GuildWar {
		get;
		private set;
	}

	[Manager()]
	public static GuildSiegeManager GuildSiege {
		get;
		private set;
	}

	[Manager()]
	public static HeroTrainingManager HeroTraining {
		get;
		private set;
	}

	[Manager()]
	public static MailboxManager Mailbox {
		get;
		private set;
	}

	[Manager()]
	public static LoginBonusManager LoginBonus {
		get;
		private set;
	}

	#endregion

	private static List<IManager> _startSequence;

	protected override bool IsWaitingForLogins
	{
		get
		{
			// Logins are pending until the Kong object has logged.
			return !KongGameObject.HasLogged;
		}
	}

	protected override void BeginLogin_iPhone()
	{
		// Adds nothing to the base login step.
		base.BeginLogin_iPhone();
	}

	/// <summary>
	/// The empty body replaces the base method, so no webplayer login step runs.
	/// </summary>
	protected override void BeginLogin_Webplayer()
	{
	}

	protected override void BeginLogin_Android()
	{
		base.BeginLogin_Android();
	}
	
	private IPurchaseManager InitPlatformPurchaseManager()
	{
		// The cast yields null if the component is missing or does not implement IPurchaseManager.
		return gameObject.GetComponent<IAPDroidManager>() as IPurchaseManager;
	}

	private void OnEnable()
	{
		// Keeps this object and every manager component on it alive across scene loads; the tag
		// lets other code find it by tag lookup.
		DontDestroyOnLoad(gameObject);
		gameObject.tag = "Managers";
	}
}
