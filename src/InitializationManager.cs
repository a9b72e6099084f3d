/*
 * Loads the game's startup data through Service coroutines, applies each response and reports app
 * lifecycle events to analytics. Startup requests init data, and OnStartupComplete applies it and
 * marks the manager Started. Refresh, ForceRefresh and UpdateGame request it again later, and all
 * of these paths go through ProcessData. ProcessData and the version request both feed
 * CheckVersion, which offers a restart when the server version string changes, and ProcessData
 * also shows an update alert when a newer client is required. The pause and quit handlers share
 * _startTime to measure session and background durations.
 */
using System;
using System.Collections;
using UnityEngine;
using LanviMex.Utils;


	[AddComponentMenu("Tyrant/Managers/Initialization Manager")]
	public class InitializationManager : GameManager
	{
		public int UpdateSeconds = 3600;
		
		public InitResponse LastResponse { get; set; }
		public GetVersionResponse LastVersionResponse { get; set;}
		
		protected string _version;
		public string Version { get { return _version; } }
		
		/// <summary>
		/// Startup does not set _startTime, so it stays at zero until Refresh or a pause sets it,
		/// and the first session_length counts from app launch.
		/// </summary>
		protected float _lastLocalUpdateTime;
		protected float _startTime;
		public float StartTime { get { return _startTime; } }
		
		private int _sessionInterval = 5;
		private DateTime _sessionTimestamp;
		
		/// <summary>
		/// Rounds the elapsed float with Convert.ToInt32. For example, 4000.6 - 399.9 = 3600.7
		/// gives 3601, so NeedsUpdate is true for the default UpdateSeconds of 3600, while exactly
		/// 3600 is not.
		/// </summary>
		public int SecondsSinceLastUpdate { 
			get { return Convert.ToInt32(Time.realtimeSinceStartup - _lastLocalUpdateTime); }
		}
		
		public bool NeedsUpdate {
			get { return SecondsSinceLastUpdate > UpdateSeconds; }
		}
		
		public override void Startup()
		{
			_lastLocalUpdateTime = Time.realtimeSinceStartup;
			Messenger<string>.Broadcast("LOADING_EVENT", "Getting user data...");
			StartCoroutine(Service.InitGame(OnStartupComplete));
		}
		
		public override void Shutdown()
		{
			_status = TManagerStatus.Shutdown;
		}
		
		#region Refresh and Initialization
		
		public void Refresh()
		{
			// If its been a while, reinitialize
			if (NeedsUpdate) {
				Debug.Log("Refresh init data");
				_lastLocalUpdateTime = Time.realtimeSinceStartup;
				_startTime = Time.realtimeSinceStartup;
				StartCoroutine(Service.UpdateGame(OnInitialDataLoaded));
			}
		}
		
		/// <summary>
		/// Unlike Refresh, it ignores NeedsUpdate and leaves _startTime alone, so time_to_load
		/// counts from the previous reset. Callers can yield on it to wait for the update coroutine
		/// to finish.
		/// </summary>
		public IEnumerator ForceRefresh()
		{
			Debug.Log("Force Refresh init data");
			_lastLocalUpdateTime = Time.realtimeSinceStartup;
			yield return StartCoroutine(Service.UpdateGame(OnInitialDataLoaded));
		}
		
		public void UpdateGame()
		{
			StartCoroutine(Service.UpdateGame(OnDataUpdated));
		}
		
		/// <summary>
		/// A failed result with a message shows that message and returns before Started is set. A
		/// failed result with an empty message is still processed as data.
		/// </summary>
		private void OnStartupComplete(InitResponse res)
		{
			if (!res.Response.Result && !string.IsNullOrEmpty(res.Response.ResultMessage)) {
				Managers.Screen.Say(res.Response.ResultMessage);
				return;
			}
			
			ProcessData(res);
			
			_status = TManagerStatus.Started;
			
			HandleNewSession();
			
			Managers.Analytics.logCortexEvent("tutorial", "0", "10");
			
		}
		
		/// <summary>
		/// Pausing records session_length and resets _startTime, so resuming measures the time
		/// away. For example, with _startTime 40, a pause at 100 logs 60 and sets 100, and a resume
		/// at 160 logs time_in_background 60. focus is "0" on pause and "1" on resume.
		/// </summary>
		private void OnApplicationPause(bool pause)
		{
			Hashtable customData = new Hashtable();
			customData.Add("focus", "" + (pause ? 0 : 1));
			
			// Paused
			if (pause) {
				customData.Add("session_length", (int)(Time.realtimeSinceStartup - _startTime));
				_startTime = Time.realtimeSinceStartup;
				
				// Schedule our off-line notifications
				Managers.Notification.ScheduleOnPauseNotifications();
				
			}
			// Unpaused... back to app
			else {
				float now = Time.realtimeSinceStartup;
				
				customData.Add("time_in_background", (int)(now - _startTime));
				
				// see if this is a new session
				HandleNewSession(true);
				
				// Clear the notifications.. we're back
				Managers.Notification.CancelAll();
			}
			
			Managers.Analytics.logCortexEvent("app_event", customData);
			
			logNotifications();
		}
		
		private void OnApplicationQuit() 
		{
			Hashtable customData = new Hashtable();
			customData.Add("closed", "1");
			customData.Add("session_length", (int)(Time.realtimeSinceStartup - _startTime));
			
			// Quit so track the app event
			if (Managers.Analytics != null) {
				Managers.Analytics.logCortexEvent("app_event", customData);
			}
			
			logNotifications();
			
			// Schedule our off-line notifications
			if (Managers.Notification != null) {
				Managers.Notification.ScheduleOnPauseNotifications();
			}
		}
		
		private void OnInitialDataLoaded(InitResponse res)
		{
			ProcessData(res);
			
			Messenger.Broadcast("INITIAL_DATA_UPDATED");
			
			// Track duration for load initial data so we can monitor this
			Hashtable customData = new Hashtable();
			customData.Add("init", "1");
			customData.Add("time_to_load", (Time.realtimeSinceStartup - _startTime));
			
			Managers.Analytics.logCortexEvent("app_event", customData);
		}
				
		private void OnDataUpdated(InitResponse res)
		{
			ProcessData(res);
		}
				
		private void logNotifications(){
			
			if(Managers.Player != null && Managers.Player.EnergyNotificationTime > 0){
				
				Hashtable customData = new Hashtable();
				customData.Add("type", "2");
				customData.Add("fire_time", Managers.Player.EnergyNotificationTime);
				
				Managers.Analytics.logCortexEvent("notification", customData);
			}	
		}
		
		#endregion
		
		#region Custom XPromo Events
		/// <summary>
		/// _sessionTimestamp starts as DateTime.MinValue, so the first call always counts. Later
		/// calls within _sessionInterval seconds of the last counted one are ignored. The count
		/// persists in PlayerPrefs across launches, and only the 2nd and 10th sessions send a
		/// filtered AdX event.
		/// </summary>
		private void HandleNewSession(bool notifyAdx = false)
		{
			DateTime now= DateTime.Now;
			TimeSpan ts = now.Subtract(_sessionTimestamp);
			
			if(ts.TotalSeconds < _sessionInterval) {
				return;
			}
			
			_sessionTimestamp = DateTime.Now;
			
			Debug.Log("New Session event");
			
			if(notifyAdx){
				Managers.Analytics.SendSimpleAdXEvent("Launch", string.Empty, string.Empty);
			}
			
			int sessionCount = PlayerPrefs.GetInt("session_count", 0);
			sessionCount++;
			PlayerPrefs.SetInt("session_count", sessionCount);
			
			if (sessionCount == 2) {
				Managers.Analytics.SendFilteredAdXEvent("session2");
			} else if (sessionCount == 10) {
				Managers.Analytics.SendFilteredAdXEvent("session10");
			}
		}
		#endregion
		
		#region Mutli-Use Methods
		private void ProcessData(InitResponse res)
		{
			
			LastResponse = res;
			
			CheckVersion(res.Response.Version);
			
			int reqVersion = res.LatestClientVersion;
			int actVersion = AppInfo.CLIENT_VERSION;
						
			// A LatestClientVersion of zero or less disables the check. Otherwise, for example, 15
			// against a local 14 shows the alert, whose button is handled by onClickUpdate.
			if (reqVersion > 0 && reqVersion > actVersion ) {
				Debug.Log("Client needs an update. " + res.iTunesAppID + " reqVersion=" + reqVersion);
				EtceteraAndroidManager.alertButtonClickedEvent += onClickUpdate;
				EtceteraAndroid.showAlert(LocalizationUtil.LocalizeUI("New Version"), LocalizationUtil.LocalizeMessage("A new update is available!  Please update now.", "Client Update Required"), LocalizationUtil.LocalizeUI("Update"));
			}
		}
		
		private void registerForNotifications(InitResponse res)
		{
			
		}
		
		private void onUrbanAirshipSuccess(){
			Debug.Log("<***> Urban Airship Success");
		}
		
		private void onUrbanAirshipFail(string pError){
			Debug.Log("<***> Urban Airship Fail: " + pError);
		}
		
		private void onNotificationReceived(IDictionary notification)  {
        	 Debug.Log("<***> Notification Received: " + notification);
        }
		
		private void onRegisterNotificationFail(string pError){
			Debug.Log("<***> Remote Register Fail: " + pError);
		}
		
		private void onRegisterNotificationSuccess(string deviceToken){
			Debug.Log("<***> Remote Register S: " + deviceToken);
		}
		#endregion
		
		public void clearSpecialEvent() {
			
		}
		
		#region Version Manager
		public void GetVersion()
		{
			StartCoroutine(Service.GetVersionNumber(OnVersionRetrieved));
		}
		
		private void OnVersionRetrieved(GetVersionResponse response)
		{
			CheckVersion(response.Response.Version);
			
			LastVersionResponse = response;
			
			Messenger.Broadcast("VERSION_UPDATED");
		}
		
		/// <summary>
		/// During combat it returns before storing the version, so a change is picked up at a later
		/// check outside combat. Empty versions are ignored. The first non-empty version is only
		/// remembered, and a later different one shows a popup whose callback calls Restart.
		/// </summary>
		public void CheckVersion(string version)
		{			
			Debug.Log("version retrieved: " + version);
			
			// If user is in combat... wait until they're done to restart the game
			if (Managers.Screen.CurrentScreen == TScreen.Combat) {
				return;
			}
			
			if (string.IsNullOrEmpty(version) || version == string.Empty) {
				return;
			}
			
			if (!string.IsNullOrEmpty(_version) && _version != version) {
				Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Animation Throwdown has been updated and will refresh now.", "Server Refresh Message"), null, a => { Restart(); }, 4, 0);
			}
			
			_version = version;
		}
		
		public void Restart()
		{
			// The global:: prefix is needed because this class's own Startup method would
			// otherwise hide the Startup type.
			global::Startup.RestartGame();
		}
		
		private void onClickUpdate(string text) {
				EtceteraAndroid.showWebView("https://play.google.com/store/apps/details?id=" + AppInfo.AppBundle);
				Application.LoadLevel("ResetScreen");
		}
		
		private void onRefreshPage() {
			
		}
		#endregion
	}
