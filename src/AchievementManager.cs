/*
 * Keeps the player's quest list from server responses, tracks seen, completed, progress-checkpoint
 * and dialog flags per achievement in PlayerPrefs, and reports progress and leaderboard scores
 * through Unity's Social API. OnAPIResponse replaces the sorted list and the ID lookup, broadcasts
 * ACHIEVEMENTS_UPDATED and may start ShowCompletedAchievements. That loop shows one
 * QuestCompletePopup after another while any achievement has Status 1. Scene loads, tutorial
 * messages and AutoShowCompleted decide when the loop may run, and _showRun lets a scene load end
 * a waiting loop. Most lookups need OnAPIResponse to have filled achievements and dict first.
 */
using DorvaDex;
using DorvaDex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AchievementManager : GameManager
{
	private const string STAT_CHAPTER = "chapter_stat";
	private const string STAT_PVP_RANK = "pvp_stat";
	private const string STAT_COMBOS_RESEARCHED = "research_stat";
	private const string STAT_UPGRADE_LEVEL = "upgrade_stat";
	private const string STAT_FUSION_LEVEL = "fusion_stat";
	private const string ACHIEVEMENT_LEADER_CHOSEN = "CgkI3vfRmfwMEAIQAA";
	private const string ACHIEVEMENT_CHAPTER_1 = "CgkI3vfRmfwMEAIQAQ";
	private const string ACHIEVEMENT_CHAPTER_5 = "CgkI3vfRmfwMEAIQBw";
	private const string ACHIEVEMENT_CHAPTER_10 = "CgkI3vfRmfwMEAIQCA";
	private const string ACHIEVEMENT_CHAPTER_15 = "CgkI3vfRmfwMEAIQCQ";
	private const string ACHIEVEMENT_CHAPTER_20 = "CgkI3vfRmfwMEAIQCg";
	private const string ACHIEVEMENT_CHAPTER_25 = "CgkI3vfRmfwMEAIQCw";
	private const string ACHIEVEMENT_COMBO_RESEARCH_1 = "CgkI3vfRmfwMEAIQAg";
	private const string ACHIEVEMENT_COMBO_RESEARCH_100 = "CgkI3vfRmfwMEAIQDA";
	private const string ACHIEVEMENT_COMBO_RESEARCH_150 = "CgkI3vfRmfwMEAIQDQ";
	private const string ACHIEVEMENT_PVP_RANK_1 = "CgkI3vfRmfwMEAIQAw";
	private const string ACHIEVEMENT_PVP_RANK_5 = "CgkI3vfRmfwMEAIQDg";
	private const string ACHIEVEMENT_PVP_RANK_10 = "CgkI3vfRmfwMEAIQDw";
	private const string ACHIEVEMENT_PVP_RANK_15 = "CgkI3vfRmfwMEAIQEA";
	private const string ACHIEVEMENT_GUILD_JOINED = "CgkI3vfRmfwMEAIQBA";
	private const string ACHIEVEMENT_FUSION_LV1 = "CgkI3vfRmfwMEAIQEQ";
	private const string ACHIEVEMENT_FUSION_LV2 = "CgkI3vfRmfwMEAIQEg";
	private const string ACHIEVEMENT_UPGRADE = "CgkI3vfRmfwMEAIQEw";
	private const string ACHIEVEMENT_UPGRADE_LV5 = "CgkI3vfRmfwMEAIQFA";
	private const string LEADERBOARD_PVE_LEVEL = "CgkI3vfRmfwMEAIQBQ";
	private const string LEADERBOARD_PVP_WINS = "unused";
	private const string LEADERBOARD_PVP_SCORE = "CgkI3vfRmfwMEAIQBg";
	/// <summary>
	/// Sorted by Order, then ID. It is null until the first response carrying user_achievements, so
	/// methods that iterate it need that response first.
	/// </summary>
	private List<ServiceAchievementData> achievements;
	/// <summary>
	/// Holds the same entries keyed by AchievementID for GetAchievement and is rebuilt on each
	/// user_achievements response.
	/// </summary>
	private Dictionary<int, ServiceAchievementData> dict;
	private List<ServiceAchievementData> completed;
	/// <summary>
	/// Achievement ID from show_achievement, held until CheckAchievementToShow broadcasts it; 0
	/// means none is pending.
	/// </summary>
	private int achievementToDisplay;
	/// <summary>
	/// Set while a tutorial is active; it holds a new show loop before its first popup.
	/// </summary>
	private bool _paused;
	/// <summary>
	/// True while a show loop runs, so a second start returns at once.
	/// </summary>
	private bool _showing;
	/// <summary>
	/// Generation counter: each loop remembers its value and quits at its next wait once the value
	/// has changed.
	/// </summary>
	private int _showRun;
	private bool _autoShowCompleted;
	/// <summary>
	/// Setting true starts a show loop at once. Setting false only stops later AutoShow calls and
	/// does not end a running loop.
	/// </summary>
	public bool AutoShowCompleted
	{
		get
		{
			return _autoShowCompleted;
		}
		set
		{
			_autoShowCompleted = value;
			if (value)
			{
				base.StartCoroutine(ShowCompletedAchievements());
			}
		}
	}
	/// <summary>
	/// A ready scene or the end of a tutorial retries the auto-show, a tutorial start holds it, and
	/// DISPLAY_ACHIEVEMENTS_POPUP opens the quest list at the given ID.
	/// </summary>
	public override void Startup()
	{
		Messenger.AddListener("SCENE_READY", new Callback(OnSceneReady));
		Messenger.AddListener("TUTORIAL_ACTIVATED", new Callback(Pause));
		Messenger.AddListener("TUTORIAL_DEACTIVATED", new Callback(Resume));
		Messenger<int>.AddListener("DISPLAY_ACHIEVEMENTS_POPUP", ShowQuestsPopup);
		_status = TManagerStatus.Started;
	}
	public override void Shutdown()
	{
		// Delegates built from the same method and instance compare equal to the ones added, so
		// these removals match.
		Messenger.RemoveListener("SCENE_READY", new Callback(OnSceneReady));
		Messenger.RemoveListener("TUTORIAL_ACTIVATED", new Callback(Pause));
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", new Callback(Resume));
		Messenger<int>.RemoveListener("DISPLAY_ACHIEVEMENTS_POPUP", ShowQuestsPopup);
		_status = TManagerStatus.Shutdown;
	}
	/// <summary>
	/// Runs after each scene load. It clears the pause and showing state so the new scene can start
	/// a fresh loop, and turns auto-show off on the BootLoader and Intro screens and on elsewhere;
	/// with no Screen manager the old setting stays.
	/// </summary>
	private void OnLevelWasLoaded()
	{
		base.StopCoroutine(ShowCompletedAchievements());
		// Advancing _showRun makes the running loop end at its next step.
		_showRun++;
		_paused = false;
		_showing = false;
		if (Managers.Screen != null)
		{
			_autoShowCompleted = (Managers.Screen.CurrentScreen != TScreen.BootLoader && Managers.Screen.CurrentScreen != TScreen.Intro);
		}
	}
	private void OnSceneReady()
	{
		AutoShow();
	}
	private void Pause()
	{
		_paused = true;
	}
	private void Resume()
	{
		_paused = false;
		AutoShow();
	}
	public override void OnAPIResponse(JSONObject json)
	{
		// Each field is handled on its own, so a response may carry any mix of them.
		if (json.HasField("completed_achievements"))
		{
			completed = json.ToJSONList<ServiceAchievementData>("completed_achievements");
		}
		if (json.HasField("user_achievements"))
		{
			achievements = json.ToJSONList<ServiceAchievementData>("user_achievements");
			// Sort key example: Order 2, ID 15 gives 20015, and Order 1, ID 40 gives 10040. Lower
			// Order comes first and ID breaks ties while IDs stay below 10000.
			achievements = achievements.OrderBy((ServiceAchievementData x) => x.Order * 10000 + x.ID).ToList();
			if (dict == null)
			{
				dict = new Dictionary<int, ServiceAchievementData>();
			}
			else
			{
				dict.Clear();
			}
			foreach (ServiceAchievementData achievement in achievements)
			{
				// Dictionary.Add throws if two entries share an AchievementID.
				dict.Add(achievement.AchievementID, achievement);
			}
			// Sent after dict is rebuilt, so listeners calling GetAchievement see the new entries.
			Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
			DisplayUnseenAchievements();
			AutoShow();
		}
		if (json.HasField("show_achievement"))
		{
			achievementToDisplay = json.ToJSONInt("show_achievement", 0);
		}
	}
	/// <summary>
	/// Returns null for an unknown ID; dict must already exist.
	/// </summary>
	public ServiceAchievementData GetAchievement(int AchievementID)
	{
		ServiceAchievementData value = null;
		dict.TryGetValue(AchievementID, out value);
		return value;
	}
	/// <summary>
	/// Returns a new list, so callers can change it without touching the stored order.
	/// </summary>
	public List<ServiceAchievementData> GetAllAchievements()
	{
		return new List<ServiceAchievementData>(achievements);
	}
	public List<ServiceAchievementData> GetFinishedAchievements()
	{
		// Status 1 is what the show loop treats as finished and waiting for its popup.
		return achievements.FindAll((ServiceAchievementData x) => x.Status == 1);
	}
	/// <summary>
	/// Sets the completed flag and resets the seen flag to 0, so the achievement counts as unseen
	/// again.
	/// </summary>
	public void MarkAchievementCompleted(int AchievementID)
	{
		PlayerPrefs.SetInt("ach_" + AchievementID + "_completed", 1);
		PlayerPrefs.SetInt("ach_" + AchievementID, 0);
	}
	public bool IsAchievementActive(int AchievementID)
	{
		return achievements.Find((ServiceAchievementData x) => x.AchievementID == AchievementID) != null;
	}
	public bool IsAchievementCompleted(int AchievementID)
	{
		return PlayerPrefs.GetInt("ach_" + AchievementID + "_completed") == 1;
	}
	/// <summary>
	/// PlayerPrefs.GetInt returns 0 for a missing key, so an ID never marked seen counts as unseen.
	/// </summary>
	public bool IsUnseenAchievement(int AchievementID)
	{
		return PlayerPrefs.GetInt("ach_" + AchievementID) == 0;
	}
	public void MarkSeenAchievement(int AchievementID)
	{
		PlayerPrefs.SetInt("ach_" + AchievementID, 1);
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}
	public void MarkSeenAllAchievements()
	{
		foreach (ServiceAchievementData achievement in achievements)
		{
			PlayerPrefs.SetInt("ach_" + achievement.AchievementID, 1);
		}
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}
	public int UnseenAchievementCount()
	{
		int count = 0;
		foreach (ServiceAchievementData achievement in achievements)
		{
			count += (IsUnseenAchievement(achievement.AchievementID) ? 1 : 0);
		}
		return count;
	}
	public int GetAchievementTimeLeft(int AchievementID)
	{
		// EndTime 1000 with GameTime 940 gives 60. An unknown ID uses EndTime 0, which goes
		// negative and is clamped to 0.
		long endTime = (GetAchievement(AchievementID) != null) ? GetAchievement(AchievementID).EndTime : 0L;
		int secondsLeft = (int)(endTime - DorvaDex.AbstractManagers.GameTime.seconds);
		return (secondsLeft <= 0) ? 0 : secondsLeft;
	}
	public bool IsNewAchievement(int AchievementID)
	{
		// Uses its own key family, separate from the seen flag; again 0, meaning new, when never
		// set.
		return PlayerPrefs.GetInt("old_ach_" + AchievementID) == 0;
	}
	public void MarkOldAchievement(int AchievementID)
	{
		PlayerPrefs.SetInt("old_ach_" + AchievementID, 1);
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}
	public void CompleteAchievement(int AchievementID, Action<CompleteAchievementResponse> callback)
	{
		base.StartCoroutine(GameManager.Service.CompleteAchievement(AchievementID, callback));
	}
	/// <summary>
	/// Stores each current Progress as the baseline that IsUnseenProgress compares against.
	/// </summary>
	public void SetProgressCheckpointForAllAchievements()
	{
		foreach (ServiceAchievementData achievement in achievements)
		{
			PlayerPrefs.SetInt("ach_progress_" + achievement.AchievementID, achievement.Progress);
		}
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}
	/// <summary>
	/// Walks the sorted list, so the first unfinished achievement by Order wins. Returns 0 when the
	/// list is empty or every entry has reached MaxProgress.
	/// </summary>
	public int GetNextAchievementID()
	{
		foreach (ServiceAchievementData achievement in achievements)
		{
			if (achievement.Progress < achievement.MaxProgress)
			{
				return achievement.AchievementID;
			}
		}
		return 0;
	}
	public int GetPreviousProgressForAchievement(int AchievementID)
	{
		// -1 marks no checkpoint. The current Progress is then used, so an achievement without a
		// checkpoint shows no unseen progress, and an unknown ID gives 0.
		int @int = PlayerPrefs.GetInt("ach_progress_" + AchievementID, -1);
		if (@int == -1)
		{
			ServiceAchievementData achievement = GetAchievement(AchievementID);
			if (achievement != null)
			{
				@int = achievement.Progress;
			}
			else
			{
				@int = 0;
			}
		}
		return @int;
	}
	public bool IsUnseenProgress(int AchievementID)
	{
		// Unseen achievements return false, so they are counted by UnseenAchievementCount only and
		// not twice. Example: checkpoint 3 and Progress 5 give true until a new checkpoint of 5 is
		// stored.
		if (IsUnseenAchievement(AchievementID))
		{
			return false;
		}
		ServiceAchievementData achievement = GetAchievement(AchievementID);
		if (achievement != null)
		{
			return GetAchievement(AchievementID).Progress != GetPreviousProgressForAchievement(AchievementID);
		}
		return false;
	}
	public int UnseenProgressCount()
	{
		int count = 0;
		foreach (ServiceAchievementData achievement in achievements)
		{
			count += (IsUnseenProgress(achievement.AchievementID) ? 1 : 0);
		}
		return count;
	}
	public bool HasDisplayedDialog(int achievement_id, string trigger)
	{
		// The key is questDialog.<id>.<trigger>, the one SetDisplayedDialog writes.
		return PlayerPrefs.GetInt("questDialog." + achievement_id + "." + trigger) > 0;
	}
	public bool HasDialog(int achievement_id, string trigger)
	{
		// Same speech lookup as DisplayDialog, but with no displayed check and no popup.
		ServiceAchievementData achievement = GetAchievement(achievement_id);
		if (achievement == null || achievement.SpeechList == null || achievement.SpeechList.Count <= 0)
		{
			return false;
		}
		ServiceSpeechData serviceSpeechData = achievement.SpeechList.Find((ServiceSpeechData x) => x.Trigger == trigger);
		if (serviceSpeechData == null)
		{
			return false;
		}
		return true;
	}
	private void SetDisplayedDialog(int achievement_id, string trigger)
	{
		PlayerPrefs.SetInt("questDialog." + achievement_id + "." + trigger, 1);
	}
	public void HandleDialogTrigger(string trigger)
	{
		// Tries achievements in sorted order and stops at the first one that shows a dialog, so
		// one trigger opens at most one speech popup.
		foreach (ServiceAchievementData achievement in achievements)
		{
			if (DisplayDialog(achievement.AchievementID, trigger, null))
			{
				break;
			}
		}
	}
	public bool DisplayDialog(int achievement_id, string trigger, Action postDialogAction = null)
	{
		// Returns true only when a popup was created and shown or queued.
		ServiceAchievementData achievement = GetAchievement(achievement_id);
		if (achievement == null || achievement.SpeechList == null || achievement.SpeechList.Count <= 0)
		{
			return false;
		}
		if (HasDisplayedDialog(achievement_id, trigger))
		{
			return false;
		}
		ServiceSpeechData serviceSpeechData = achievement.SpeechList.Find((ServiceSpeechData x) => x.Trigger == trigger);
		if (serviceSpeechData == null)
		{
			return false;
		}
		CharacterSpeechPopup characterSpeechPopup = Managers.Popup.Load<CharacterSpeechPopup>(null).Init(serviceSpeechData.Lines, false);
		if (serviceSpeechData.DisplayQuest > 0)
		{
			// DisplayQuest above 0 passes the achievement to the speech popup as well.
			characterSpeechPopup.SetQuestData(achievement);
		}
		if (postDialogAction != null)
		{
			characterSpeechPopup.setOnHide(delegate
			{
				postDialogAction();
			});
		}
		// The displayed flag is written only when the popup appears, so until then
		// HasDisplayedDialog still returns false for this trigger.
		characterSpeechPopup.setOnShow(delegate(Popup x)
		{
			SetDisplayedDialog(achievement_id, trigger);
		});
		characterSpeechPopup.ShowOrQueue();
		return true;
	}
	public void ShowQuestsPopup(int questID = 0)
	{
		QuestsPopup questsPopup = Managers.Popup.Load<QuestsPopup>(null).Init(questID);
		questsPopup.Show();
	}
	private void DisplayUnseenAchievements()
	{
		if (Status != TManagerStatus.Started)
		{
			return;
		}
	}
	public void CheckAchievementToShow()
	{
		// Broadcasts the pending ID once and resets it, so a second call does nothing until
		// another show_achievement arrives.
		if (achievementToDisplay > 0)
		{
			Messenger<int>.Broadcast("DISPLAY_ACHIEVEMENT_DETAILS", achievementToDisplay);
			achievementToDisplay = 0;
		}
	}
	private void AutoShow()
	{
		if (_autoShowCompleted)
		{
			base.StartCoroutine(ShowCompletedAchievements());
		}
	}
	public IEnumerator ShowCompletedAchievements()
	{
		// Exits at once in the BootLoader scene or while another loop holds _showing.
		if (SceneManager.GetActiveScene().name == "BootLoader" || _showing)
		{
			yield break;
		}
		_showing = true;
		// Captured generation: a scene load raises _showRun and the waits below then end this
		// loop.
		int run = _showRun;
		while (_paused)
		{
			yield return null;
			if (run != _showRun)
			{
				yield break;
			}
		}
		// Read once per loop and reset only when the loop finishes normally, so an interrupted
		// loop leaves the flag set for the next one.
		bool autoComplete = PlayerPrefs.GetInt("autoCompleteQuests", 0) > 0;
		while (true)
		{
			// Re-reads the list on each pass, so the loop ends only when no achievement has Status
			// 1; entry 0 follows the sorted order.
			ServiceAchievementData completed = Managers.Achievement.GetFinishedAchievements().ElementAtOrDefault(0);
			if (completed == null)
			{
				break;
			}
			bool done = false;
			// The end dialog is queued ahead of the completion popup, and only if that achievement
			// has an end speech not yet displayed.
			DisplayDialog(completed.AchievementID, "end");
			QuestCompletePopup popup = Managers.Popup.Load<QuestCompletePopup>(null).Init(completed, autoComplete);
			popup.setOnAfterRewards(delegate
			{
				done = true;
			});
			popup.ShowOrQueue();
			// done flips in the after-rewards callback; checking every frame lets a scene change
			// end the wait.
			while (!done)
			{
				yield return null;
				if (run != _showRun)
				{
					yield break;
				}
			}
		}
		_showing = false;
		PlayerPrefs.SetInt("autoCompleteQuests", 0);
	}
	public void recordChapterComplete(int numCompleted)
	{
		// Percent toward each threshold: numCompleted 3 gives 300, 60, 30, 20, 15 and 12. Values
		// above 100 are passed unchanged.
		recordProgress("CgkI3vfRmfwMEAIQAQ", 100f * (float)numCompleted);
		recordProgress("CgkI3vfRmfwMEAIQBw", 100f * ((float)numCompleted / 5f));
		recordProgress("CgkI3vfRmfwMEAIQCA", 100f * ((float)numCompleted / 10f));
		recordProgress("CgkI3vfRmfwMEAIQCQ", 100f * ((float)numCompleted / 15f));
		recordProgress("CgkI3vfRmfwMEAIQCg", 100f * ((float)numCompleted / 20f));
		recordProgress("CgkI3vfRmfwMEAIQCw", 100f * ((float)numCompleted / 25f));
		recordStatProgress("chapter_stat", numCompleted);
	}
	public void recordPvPRank(int numCompleted)
	{
		recordProgress("CgkI3vfRmfwMEAIQAw", 100f * (float)numCompleted);
		recordProgress("CgkI3vfRmfwMEAIQDg", 100f * ((float)numCompleted / 5f));
		recordProgress("CgkI3vfRmfwMEAIQDw", 100f * ((float)numCompleted / 10f));
		recordProgress("CgkI3vfRmfwMEAIQEA", 100f * ((float)numCompleted / 15f));
		recordStatProgress("pvp_stat", numCompleted);
	}
	public void recordComboResearch(int numCompleted)
	{
		recordProgress("CgkI3vfRmfwMEAIQAg", 100f * (float)numCompleted);
		recordProgress("CgkI3vfRmfwMEAIQDA", 100f * ((float)numCompleted / 100f));
		recordProgress("CgkI3vfRmfwMEAIQDQ", 100f * ((float)numCompleted / 150f));
		recordStatProgress("research_stat", numCompleted);
	}
	public void recordCardUpgrade(int level)
	{
		// Any upgrade reports full progress on the first achievement; level 2 gives 40 percent
		// toward the level-5 one.
		recordProgress("CgkI3vfRmfwMEAIQEw", 100f);
		recordProgress("CgkI3vfRmfwMEAIQFA", 100f * ((float)level / 5f));
	}
	public void recordFusion(int level)
	{
		// Only levels 1 and 2 report an achievement; every level still goes to recordStatProgress.
		switch (level)
		{
		case 1:
			recordProgress("CgkI3vfRmfwMEAIQEQ", 100f);
			break;
		case 2:
			recordProgress("CgkI3vfRmfwMEAIQEg", 100f);
			break;
		}
		recordStatProgress("fusion_stat", level);
	}
	public void recordLeaderChosen()
	{
		recordProgress("CgkI3vfRmfwMEAIQAA", 100f);
	}
	public void recordGuildJoined()
	{
		recordProgress("CgkI3vfRmfwMEAIQBA", 100f);
	}
	private void recordProgress(string id, float progress)
	{
		Debug.Log(string.Concat("Attempting to record progress id=", id, " progress=", progress));
		// Reports only for an authenticated local user and a non-empty ID; otherwise only the
		// attempt is logged. The result arrives later, in the callback.
		if (Social.localUser != null && Social.localUser.authenticated && !string.IsNullOrEmpty(id))
		{
			Social.ReportProgress(id, progress, delegate(bool success)
			{
				Debug.Log(string.Concat("Record progress id=", id, " progress=", progress, " success=", success));
			});
		}
	}
	private void recordStatProgress(string id, int statProgress)
	{
	}
	public void recordPveLeaderboard(int levelsCompleted)
	{
		recordScore("CgkI3vfRmfwMEAIQBQ", levelsCompleted);
	}
	public void recordPvpLeaderboard(int wins)
	{
		recordScore("unused", wins);
	}
	public void recordPvPRankLeaderboard()
	{
		ServicePVPPlayerData playerPvPData = Managers.Arena.PlayerPvPData;
		if (playerPvPData != null)
		{
			int level = playerPvPData.Level;
			// The float cast keeps the fraction from integer division. Level 4, Points 250 and
			// NextLevelPoints 1000 give 1000 × 4.25 = 4250. Nothing is sent without PvP data.
			float progress = (float)playerPvPData.Points / playerPvPData.NextLevelPoints;
			recordScore("CgkI3vfRmfwMEAIQBg", Mathf.CeilToInt(1000f * (level + progress)));
		}
	}
	private void recordScore(string id, int score)
	{
		Debug.Log(string.Concat("Attempting to record score id=", id, " score=", score));
		// Same guard as recordProgress, but posts a score to a leaderboard.
		if (Social.localUser != null && Social.localUser.authenticated && !string.IsNullOrEmpty(id))
		{
			Social.ReportScore(score, id, delegate(bool success)
			{
				Debug.Log(string.Concat("Record score id=", id, " score=", score, " success=", success));
			});
		}
	}
}
