/*
 * Holds the player's account state as sent by the game service and derives live values from it.
 * OnAPIResponse reads each optional JSON section; user data goes through UpdateUserData, which
 * copies fields into the public properties, reloads cached settings from server flags and
 * PlayerPrefs, and then broadcasts update messages. Stamina and Energy are not stored as live
 * counts: each read adds the whole recharge intervals elapsed since the last stored value. Setting
 * properties update a cached field, start a Service coroutine and broadcast. Startup must run
 * first, because it creates SessionData and loads the task list and XP table from the initial
 * response.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DorvaDex.Data;
using static DorvaDex.AbstractManagers;

[AddComponentMenu("Tyrant/Managers/Player Manager")]
public class PlayerManager : GameManager
{
	/// <summary>
	/// Replaced as a whole by UpdateUserData. Several getters below (ArenaRating, Stamina, Energy,
	/// PlayerName) read it without a null check, so they need UpdateUserData to have run with
	/// non-null data.
	/// </summary>
	public ServiceUserData 				UserData		{ get; private set; }
	public ServiceLevelRewardData 		LevelRewardData	{ get; private set; }
	public ServiceConfigData 			ConfigData		{ get; private set; }
	/// <summary>
	/// Created in Startup; keyed by session event name, and values may be null.
	/// </summary>
	public Dictionary<string, object> 	SessionData		{ get; private set; }
	public List<ServiceUserTaskData> 	taskData		{ get; private set; }
	
	protected	float 	taskTimer;
	protected	float 	refreshTimer;
	protected	bool 	needRefresh;
	
	/// <summary>
	/// Maps a level to the XP at which that level starts. It is read by LevelBaseXP and LevelMaxXP
	/// and only replaced when the initial data carries a table.
	/// </summary>
	private 	Dictionary<int, int> _XPLevels;
	
	public int LastLocalUpdateTime {
		get;
		private set;
	}

	public int LastServerUpdateTime {
		get;
		private set;
	}

	public int UserID { get; private set; }

	/// <summary>
	/// Guest only when the API exists, is ready and reports a guest; an API that is missing or not
	/// yet ready reads as Registered.
	/// </summary>
	public new TPlayerStatus Status {
		get {
			KongregateAPI api = KongregateAPI.GetAPI();
			return api != null && api.IsReady() && api.Services.IsGuest() ? TPlayerStatus.Guest : TPlayerStatus.Registered;
		}
	}

	public DateTime InstallDate { get; private set; }
	public int SoftCurrency { get; private set; }
	public int HardCurrency { get; private set; }
	public int SalvagePoints { get; private set; }
	public int MaxSalvage { get; private set; }
	public int MaxCards { get; private set; }
	public int ActiveDeckID { get; private set; }
	public int CommanderUnlockRarity { get; private set; }
	public int BaseXP { get; private set; }
	public int XP { get; private set; }
	public int NextXP { get; private set; }
	public int Level { get; private set; }
	public int MaxResearchSlots { get; private set; }
	/// <summary>
	/// Without config data both refill costs read 999.
	/// </summary>
	public int EnergyRefillCost { get { return ConfigData == null ? 999 : ConfigData.EnergyRechargeCost; } }
	public int StaminaRefillCost { get { return ConfigData == null ? 999 : ConfigData.StaminaRechargeCost; } }
	
	public int BoostLevel { 
		get; 
		set; 
	}
	public int BoostEndTime {
		get;
		set; 
	}

	public bool CombatAutoShift { get { return ConfigData == null ? false : ConfigData.CombatAutoShift; } }
	public bool CombatTrample { get { return ConfigData == null ? false : ConfigData.CombatTrample; } }
	public float CombatHealthMod { get { return ConfigData == null ? 1 : ConfigData.CombatHealthMod; } }
	
	public int ArenaRating { get { return UserData.ArenaRating; } }
	public int ArenaLevel { get { return UserData.ArenaLevel; } }
	public int ArenaWins { get { return UserData.ArenaWins; } }
	public bool UsingBattlefieldCombos { 
		get { 
			return UserData != null?UserData.UsingBattlefieldCombos:false; 
		}
	}

	public int StaminaRechargeTime	{ get; private set; }
	public int MaxStamina			{ get; private set; }
	
	/// <summary>
	/// Whole seconds since the stored stamina value was recorded, measured on GameTime.
	/// </summary>
	private int SecondsSinceStaminaUpdate { get { return (int)(GameTime.seconds - UserData.LastStaminaTime); } }
	
	/// <summary>
	/// Stored values at or above the cap are returned unchanged, even above MaxStamina. Otherwise
	/// whole intervals are added: stored 3, max 10, recharge 60, 150 s elapsed gives min(3 +
	/// 150/60, 10) = 5. The recharge time must be non-zero.
	/// </summary>
	public int Stamina {
		get {
			if( this.UserData.Stamina >= MaxStamina )
				return this.UserData.Stamina;
			else
				return Math.Min(this.UserData.Stamina + this.SecondsSinceStaminaUpdate / this.UserData.StaminaRechargeTime, MaxStamina);
		}
	}
	
	/// <summary>
	/// With 150 s elapsed and a 60 s recharge, the next point is 60 - 150 % 60 = 30 s away.
	/// </summary>
	public int StaminaRechargeTimeLeft {
		get {
			if( Stamina >= MaxStamina )
				return 0;
			else
				return StaminaRechargeTime - (SecondsSinceStaminaUpdate % StaminaRechargeTime);
		}
	}
	
	public int EnergyNotificationTime { get; private set; }
	public int EnergyRechargeTime { get; private set; }
	public int MaxEnergy { get; private set; }
	
	private int SecondsSinceEnergyUpdate { get { return (int)(GameTime.seconds - UserData.EnergyUpdateTime); } }
	
	/// <summary>
	/// Only a stored value strictly above the cap is returned as is. A stored value equal to the
	/// cap takes the min branch and still yields the cap, for example min(10 + n, 10) = 10.
	/// </summary>
	public int Energy {
		get {
			if( this.UserData.Energy > UserData.MaxEnergy ) 
				return this.UserData.Energy;
			else
				return Math.Min(this.UserData.Energy + this.SecondsSinceEnergyUpdate / this.EnergyRechargeTime, this.MaxEnergy);
		}
	}
	public int EnergyRechargeTimeLeft {
		get {		
			if( Energy >= MaxEnergy )
				return 0;
			else
				return EnergyRechargeTime - (SecondsSinceEnergyUpdate % EnergyRechargeTime);
		}
	}

	/// <summary>
	/// Returns 0 when the table is not loaded or lacks the level.
	/// </summary>
	public int LevelBaseXP( int Level )
	{
		if( _XPLevels == null || !_XPLevels.ContainsKey( Level ) ) 
			return 0;

		return _XPLevels[ Level ];
	}

	/// <summary>
	/// Reads the next level's start. At the top level it falls back to the level's own start: with
	/// {1:0, 2:100, 3:250}, LevelMaxXP(2) = 250 and LevelMaxXP(3) = 250.
	/// </summary>
	public int LevelMaxXP( int Level )
	{
		if( _XPLevels == null || !_XPLevels.ContainsKey( Level+1 ) ) return LevelBaseXP( Level );
		
		return _XPLevels[ Level+1 ];
	}

	protected bool _gainedLevel = false;
	public bool GainedLevel { get { return _gainedLevel; } }
	
	private bool _autoPilotSetting = false;
	private int _combatSpeedSetting = 0;
	private int _tutorialSetting = 0;
	private bool _autoComboSetting = false;
	private bool _autoDeckSetting = false;
	
	
	private bool _musicSetting = true;
	private bool _soundSetting = true;
	private bool _vfxSetting = true;

	private bool _energyNotifSetting = true;
	private bool _researchNotifSetting = true;
	private bool _guildWarMatchNotifSetting = true;

	/// <summary>
	/// Skips unchanged names. The local name changes before the service call and no result is
	/// checked.
	/// </summary>
	public string PlayerName
	{
		get{ return UserData.Name; }
		set{
			if( UserData.Name == value ) return;
			
			UserData.Name = value;
			StartCoroutine(
				Service.SetUserName( value )
			);
		}
	}
	
	/// <summary>
	/// The equality guard prevents a repeat request and broadcast. The broadcast here is immediate,
	/// and OnUserFlagSet broadcasts again when the request returns.
	/// </summary>
	public bool MusicSetting
	{
		get{ return _musicSetting; }
		set{
			if( _musicSetting == value ) return;
			
			_musicSetting = value;
			StartCoroutine(
				Service.SetUserFlag( "music", value?1:0, OnUserFlagSet )
			);
			
			Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
		}
	}
	
	public bool SoundSetting
	{
		get{ return _soundSetting; }
		set{
			if( _soundSetting == value ) return;
			
			_soundSetting = value;
			StartCoroutine(
				Service.SetUserFlag( "sound", value?1:0, OnUserFlagSet )
			);
			
			Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
		}
	}
	
	public bool VfxSetting
	{
		get{ return _vfxSetting; }
		set{
			if( _vfxSetting == value ) return;
			
			_vfxSetting = value;
			StartCoroutine(
				Service.SetUserFlag( "high_quality_vfx", value?1:0, OnUserFlagSet )
			);
			
			Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
		}
	}

	/// <summary>
	/// Notification settings are kept only in PlayerPrefs, not sent to the service. UpdateUserData
	/// reloads them with a default of 1, which means on.
	/// </summary>
	public bool EnergyNotifSetting
	{
		get{ return _energyNotifSetting; }
		set{
			if( _energyNotifSetting == value ) return;
			
			_energyNotifSetting = value;
			
			PlayerPrefs.SetInt( "energy_notifications", value?1:0 );
	
			Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
		}
	}

	public bool ResearchNotifSetting
	{
		get{ return _researchNotifSetting; }
		set{
			if( _researchNotifSetting == value ) return;
			
			_researchNotifSetting = value;
			
			PlayerPrefs.SetInt( "research_notifications", value?1:0 );
	
			Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
		}
	}

	public bool GuildWarMatchNotifSetting
	{
		get{ return _guildWarMatchNotifSetting; }
		set{
			if( _guildWarMatchNotifSetting == value ) return;
			
			_guildWarMatchNotifSetting = value;
			
			PlayerPrefs.SetInt( "guild_war_match_notifications", value?1:0 );
	
			Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
		}
	}
	
	/// <summary>
	/// Unlike the audio and VFX setters, this one does not broadcast itself; only the OnUserFlagSet
	/// callback does.
	/// </summary>
	public bool AutoPilotSetting
	{
		get{ return _autoPilotSetting; }
		set{
			if( _autoPilotSetting == value ) return;
			
			_autoPilotSetting = value;
			
			StartCoroutine(
				Service.SetUserFlag( "autopilot", ( value?1:0 ), OnUserFlagSet )
			);
		}
	}

	public int CombatSpeedSetting
	{
		// SkipCombatActions forces 4, and a stored value of 0 or less reads as 1.
		get{ return SkipCombatActions?4:(_combatSpeedSetting>0?_combatSpeedSetting:1); }
		set{
			// The guard compares the raw value to the stored, clamped one. With 4 stored, setting
			// 7 passes the guard, clamps to 4 and sends 4 again.
			if( _combatSpeedSetting == value ) return;
			
			_combatSpeedSetting = Mathf.Clamp(value, 1, 4);
			
			StartCoroutine(
				Service.SetUserFlag( "speed", _combatSpeedSetting, OnUserFlagSet )
			);
		}
	}
	public bool SkipCombatActions {get;set;}
	/// <summary>
	/// Sent to the service unclamped, as the raw integer.
	/// </summary>
	public int TutorialSetting
	{
		get{ return _tutorialSetting; }
		set{
			if( _tutorialSetting == value ) return;
			
			_tutorialSetting = value;
			
			StartCoroutine(
				Service.SetUserFlag( "tutorial", _tutorialSetting, OnUserFlagSet )
			);
		}
	}

	public bool AutoComboSetting
	{
		get{ return _autoComboSetting; }
		set{
			if( _autoComboSetting == value ) return;
			
			_autoComboSetting = value;
			
			StartCoroutine(
				Service.SetUserFlag( "autocombo", ( _autoComboSetting?1:0 ), OnUserFlagSet )
			);
		}
	}

	public bool AutoDeckSetting
	{
		get{ return _autoDeckSetting; }
		set{
			if( _autoDeckSetting == value ) return;
			
			_autoDeckSetting = value;
			
			StartCoroutine(
				Service.SetUserFlag( "autodeck", ( _autoDeckSetting?1:0 ), OnUserFlagSet )
			);
		}
	}

	/// <summary>
	/// Runs updateTasks once per second. Refresh requests made during the 5 s cooldown leave
	/// needRefresh set, so they merge into one ForceRefresh once the cooldown ends.
	/// </summary>
	void Update()
	{
		taskTimer -= Time.deltaTime;
		if( taskTimer <= 0.0f ){
			updateTasks();
			taskTimer = 1.0f;
		}

		if( refreshTimer > 0.0f ){
			refreshTimer -= Time.deltaTime;
		}else
		if( needRefresh ){
			needRefresh = false;
			StartCoroutine( Managers.Initialization.ForceRefresh() );
			refreshTimer = 5.0f;
		}
	}

	/// <summary>
	/// SessionData is created before anything else can use it. Calling OnInitialDataUpdated
	/// directly picks up a response already received, so Initialization.LastResponse must be
	/// non-null here; the listener handles later ones.
	/// </summary>
	public override void Startup()
	{
		SessionData	= new Dictionary<string, object>();
		
		Messenger.AddListener( "INITIAL_DATA_UPDATED", OnInitialDataUpdated );
		
		OnInitialDataUpdated();
		
		_status = TManagerStatus.Started;
	}
	
	/// <summary>
	/// Only the listener is removed; SessionData and cached state stay as they were.
	/// </summary>
	public override void Shutdown()
	{
		Messenger.RemoveListener( "INITIAL_DATA_UPDATED", OnInitialDataUpdated );
		
		_status = TManagerStatus.Shutdown;
	}
	
	void OnInitialDataUpdated()
	{
		InitResponse initialData = Managers.Initialization.LastResponse;
		// Task data is overwritten even with null, but the XP table keeps its previous value when
		// the response has none.
		taskData = initialData.UserTaskData;

		if( initialData.UserLevels != null ) _XPLevels = initialData.UserLevels;
	}
	
	public override void OnAPIResponse( JSONObject json )
	{		
		// User data is applied before the starter commander is read, so player listeners have
		// already been notified when the deck manager gets the id.
		if( json.HasField( "user_data" ) ){
			UpdateUserData(
				new ServiceUserData( json.GetField( "user_data" ) )
			);

			if( json.GetField( "user_data" ).HasField( "starter_hero_id" ) ){
				Managers.Deck.SetStartingCommander(json.GetField("user_data").ToJSONInt("starter_hero_id", 0));
			}
		}
		
		if( json.HasField( "user_tasks" ) )
			taskData = json.ToJSONList< ServiceUserTaskData >( "user_tasks" );
		
		if( json.HasField("config_data") )
			ConfigData		= new ServiceConfigData( json.GetField( "config_data" ) );
		
		//Offerwall rewards
		if( json.HasField("offerwall_rewards") ){
			ServiceRewardData rewards	= new ServiceRewardData( json.GetField("offerwall_rewards") );
			if( PlayerPrefs.HasKey("offerwall_rewards") ){
				int prevCash						= PlayerPrefs.GetInt("offerwall_rewards");
				rewards.HardCurrency				+= prevCash;
			}
			PlayerPrefs.SetInt("offerwall_rewards", rewards.HardCurrency);
		}
	}
	
	/// <summary>
	/// UserData is assigned before the null check. Null therefore clears UserData but leaves every
	/// copied property at its old value, with no broadcast.
	/// </summary>
	public void UpdateUserData(ServiceUserData data)
	{
		UserData			= data;

		Debug.Log("user data updated");
		if(data == null)
			return;
		
		// Computed before Level is overwritten; the Level > 0 test excludes the first load. From
		// level 4 to 6 only the level 6 event fires.
		_gainedLevel		= Level > 0 && data.Level > Level;
		LevelRewardData		= data.LevelReward;
		
		if( _gainedLevel ){
			switch( data.Level ){
			case 5:
				KongregateAPI.GetAPI().Analytics.AddEvent("adjust.EVENT_TOKEN_LEVEL_5");
				break;
			case 6:
				KongregateAPI.GetAPI().Analytics.AddEvent("adjust.EVENT_TOKEN_LEVEL_6");
				break;
			case 7:
				KongregateAPI.GetAPI().Analytics.AddEvent("adjust.EVENT_TOKEN_LEVEL_7");
				break;
			}
		}
		
		MaxEnergy 			= data.MaxEnergy;
		UserID				= data.UserID;
		EnergyRechargeTime	= data.EnergyRechargeTime;
		
		SalvagePoints		= data.SalvagePoints;
		MaxSalvage			= data.MaxSalvage;
		MaxCards			= data.MaxCards;
		
		BaseXP				= data.BaseXP;
		NextXP				= data.NextXP;
		
		XP					= data.XP;
		Level				= data.Level;
		
		SoftCurrency		= data.SoftCurrency;
		HardCurrency		= data.HardCurrency;
		
		MaxResearchSlots	= data.MaxResearchSlots;
		MaxStamina			= data.MaxStamina;
		StaminaRechargeTime	= data.StaminaRechargeTime;

		BoostLevel 			= data.BoostLevel; 
		BoostEndTime 		= data.BoostEndTime; 

		ActiveDeckID		= data.ActiveDeckID;
		
		// Reloaded from PlayerPrefs on every update; defaults to on.
		_energyNotifSetting = PlayerPrefs.GetInt( "energy_notifications", 1 ) > 0;
		_researchNotifSetting = PlayerPrefs.GetInt( "research_notifications", 1 ) > 0;
		_guildWarMatchNotifSetting = PlayerPrefs.GetInt( "guild_war_match_notifications", 1 ) > 0;
		
		// Written to the fields directly, bypassing the setters, so server flags cause no service
		// calls or per-setting broadcasts.
		_autoPilotSetting 	= data.Flags.AutoPilotOn;
		_soundSetting 		= data.Flags.SoundOn;
		_musicSetting 		= data.Flags.MusicOn;
		_combatSpeedSetting = data.Flags.Speed;
		_tutorialSetting	= data.Flags.Tutorial;
		_autoComboSetting	= data.Flags.AutoComboOn;
		_autoDeckSetting	= data.Flags.AutoDeckOn;
		_vfxSetting			= data.Flags.HighQualityVfxOn;
		
		InstallDate			= data.InstallDate;
		
		// Rounded days since install; the event fires on every update whose rounded value matches,
		// so one day can send it more than once.
		double daysSinceInstall = Math.Round(DateTime.Now.Subtract(InstallDate).TotalDays);
		if(daysSinceInstall == 30){
			Managers.Analytics.SendFilteredAdXEvent("day30");
		}else if(daysSinceInstall == 14){
			Managers.Analytics.SendFilteredAdXEvent("day14");
		}else if(daysSinceInstall == 7){
			Managers.Analytics.SendFilteredAdXEvent("day7");
		}else if(daysSinceInstall == 3){
			Managers.Analytics.SendFilteredAdXEvent("day3");
		}else if(daysSinceInstall == 1){
			Managers.Analytics.SendFilteredAdXEvent("day1");
		}
		
		LastLocalUpdateTime	= (int)DateTime.Now.Ticks;
		LastServerUpdateTime= data.LastUpdateTime;
		
		// Sent only after every field is set, so listeners see consistent values.
		Messenger.Broadcast( "PLAYER_DATA_UPDATED" );
		Messenger.Broadcast( "PLAYER_CURRENCY_UPDATED" );
		Messenger.Broadcast( "PLAYER_SETTING_UPDATED" );
	}

	/// <summary>
	/// Ignores the response contents; it only signals that a setting request finished.
	/// </summary>
	private void OnUserFlagSet(SetUserFlagResponse response)
	{
		Messenger.Broadcast("PLAYER_SETTING_UPDATED");
	}

	public void Refresh()
	{
		StartCoroutine(
			Service.GetUserData()
		);
	}
	
	private void updateTasks()
	{
		if( taskData == null ) return;
	}
	
	public void RecordAdBoost(Action<RecordAdBoostResponse> callback = null)
	{
		StartCoroutine(
			Service.RecordAdBoost(callback)
		);		
	}

	/// <summary>
	/// Clears the boost and broadcasts before asking the service, so listeners show no boost until
	/// an answer arrives.
	/// </summary>
	public void GetBoostLevel(Action<GetBoostLevelResponse> callback = null)
	{
		this.BoostLevel = 0;
		this.BoostEndTime = 0;
		Messenger.Broadcast( "PLAYER_DATA_UPDATED");
		StartCoroutine(
			Service.GetBoostLevel(callback)
		);		
	}

	public void SetPlayerAge(int age, Action<SetUserAgeResponse> callback = null)
	{
		StartCoroutine(
			Service.SetUserAge(age, callback)
		);		
	}

	public void SetTutorialStarterPack(int packID, Action<SetTutorialPackResponse> callback = null)
	{
		StartCoroutine(
			Service.SetTutorialPackSelected(packID, callback)
		);		
	}

	public void GetPlayerProfile(int UserID, Action<GetUserProfileResponse> callback = null)
	{
		StartCoroutine(
			Service.GetUserProfile(UserID, callback)
		);
	}

	public void SkipTutorial(Action<SkipTutorialResponse> callback = null)
	{
		StartCoroutine(
			Service.SkipTutorial(callback)
		);
	}

	/// <summary>
	/// Needs Startup to have created SessionData.
	/// </summary>
	public bool SessionEventExists(string name)
	{
		return SessionData.ContainsKey(name);
	}
	
	/// <summary>
	/// Overwrites an existing entry of the same name.
	/// </summary>
	public void SessionEventAdd(string name, object data = null)
	{
		SessionData[name] = data;
	}
	
	/// <summary>
	/// Returns null both for a missing name and for a stored null; SessionEventExists tells them
	/// apart.
	/// </summary>
	public object SessionEventGet(string name)
	{
		if(SessionData.ContainsKey(name))
			return SessionData[name];
		return null;
	}
}

public class PopupCoroutineRunner : MonoBehaviour
{
}
