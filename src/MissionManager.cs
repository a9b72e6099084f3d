/*
 * Loads static campaign and mission definitions from the missions data set and merges the player's
 * server state from API responses: unlocked campaigns, unlocked missions with mastery levels and
 * rewards, and completions. Definitions are parsed in a coroutine at startup and again on every
 * LOCALIZATION_UPDATED message, and the manager reports Started only once that parse finishes.
 * Each response is compared with the previous lists to set public fields naming a newly unlocked
 * campaign, mission, mastery increase or reward; nothing in this class resets them. Most lookups
 * assume the server lists and the parsed data already exist.
 */
using static DorvaDex.AbstractManagers;
using LanviMex.Data;
using DorvaDex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/Mission Manager")]
public class MissionManager : GameManager
{
	const int LastTutorialMissionID = 6;

	private StaticDataProvider<Campaign, CampaignMapper> _CampaignDS;
	private StaticDataProvider<Mission, MissionMapper> _MissionDS;

	private List<ServiceCampaignData> _CurrentCampaigns;
	private List<ServiceMissionData> _CurrentMissions;

	public List<ServiceMissionCompleteData> CompletedMissions;

	public int LastMissionID;
	public int UnlockedCampaignID;
	public int UnlockedMissionID;
	public int UnlockedMissionReward;
	public int IncreasedMissionMastery;

	public int CurrentCampaignID
	{
		get
		{
			// Returns -1 when no campaign has been stored.
			return PlayerPrefs.GetInt("current_campaign", -1);
		}
		set
		{
			PlayerPrefs.SetInt("current_campaign", value);
		}
	}

	public int CompleteCampaignCount
	{
		get
		{
			int count = 0;
			
			if (_CurrentCampaigns != null)
			{
				foreach (ServiceCampaignData data in _CurrentCampaigns)
				{
					if (data.Completed)
						count++;
				}
			}

			return count;
		}
	}

	public bool TutorialMissionsActive
	{
		get
		{
			// The tutorial stays active until mission 6 appears in the completion list;
			// CompletedMissions must already have arrived.
			return !CompletedMissions.Any(x => x.MissionId == LastTutorialMissionID);
		}
	}

	public int CurrentTutorialMissionID
	{
		get
		{
			// First unlocked mission with an ID of 6 or less that is not completed, in server
			// order; 0 once all are done or none are unlocked.
			ServiceMissionData data = _CurrentMissions.Where(x => x.MissionID <= LastTutorialMissionID).FirstOrDefault(x => !CompletedMissions.Any(y => y.MissionId == x.MissionID));
			return data == null ? 0 : data.MissionID;
		}
	}

	public override void Startup()
	{
		// Rebuilds the definitions from the data as it stands after each localization change.
		Messenger.AddListener("LOCALIZATION_UPDATED", LoadMissionData);
		LoadMissionData();
	}

	public override void Shutdown()
	{
		Messenger.RemoveListener("LOCALIZATION_UPDATED", LoadMissionData);
		_status = TManagerStatus.Shutdown;
	}

	void LoadMissionData()
	{
		StartCoroutine(LoadData(Managers.Data.GetData("missions"), OnDataLoaded));
	}

	public void OnDataLoaded()
	{
		Debug.Log("missions loaded");

		_status = TManagerStatus.Started;
	}

	IEnumerator LoadData(string missionData, Action callback)
	{
		Debug.Log("mission data starting to load...");
		
		// Each yield waits one frame, so the two parses and the callback run on separate frames.
		yield return null;
		_MissionDS = new StaticDataProvider<Mission, MissionMapper>(missionData);
		
		yield return null;
		// Both providers parse the same data string, each with its own mapper.
		_CampaignDS = new StaticDataProvider<Campaign, CampaignMapper>(missionData);

		yield return null;
		callback();
	}

	public void updateTutorialMissionsCompleted()
	{
	}

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("current_campaigns"))
		{
			List<ServiceCampaignData> data = JSONObjectExtension_ServiceData.ToJSONList<ServiceCampaignData>(json, "current_campaigns");

			// No comparison happens on the first response, so initial data is not reported as
			// newly unlocked. IsCampaignLocked still checks the previous list here, since it is
			// replaced only after the loop, and only the first newly seen campaign is recorded.
			if (_CurrentCampaigns != null)
			{
				foreach (ServiceCampaignData current in data)
				{
					if (IsCampaignLocked(current.CampaignID))
					{
						UnlockedCampaignID = current.CampaignID;
						break;
					}
				}
			}

			_CurrentCampaigns = data;
		}

		if (json.HasField("current_missions"))
		{
			List<ServiceMissionData> data = JSONObjectExtension_ServiceData.ToJSONList<ServiceMissionData>(json, "current_missions");
		
			if (_CurrentMissions != null)
			{
				foreach (ServiceMissionData current in data)
				{
					// Looks in the previous mission list, which is replaced only after this loop.
					ServiceMissionData old = UnlockedMissionData(current.MissionID);

					if (old == null)
					{
						//Newly Unlocked Mission
						if (UnlockedMissionID == 0)
							UnlockedMissionID = current.MissionID;
					}
					else
					{
						// Mastery is tracked only for the mission last started through
						// StartMission, once tutorials are over. Example: old level 1, new level 2
						// and a reward whose MinLevel is 2 set both fields to that mission.
						if (!TutorialMissionsActive && current.MissionID == LastMissionID)
						{
							//Increased Mastery Level for Completing Mission
							if (old.Level < current.Level)
							{
								// The rewards come from the previous mission record, filtered by
								// the new level.
								if (GetMissionRewards(current.MissionID, current.Level).Count > 0)
									UnlockedMissionReward = current.MissionID;

								IncreasedMissionMastery = current.MissionID;
							}
						}
					}
				}
			}

			_CurrentMissions = data;
		}

		if (json.HasField("mission_completions"))
		{
			// Completions are replaced wholesale rather than merged.
			CompletedMissions = JSONObjectExtension_ServiceData.ToJSONList<ServiceMissionCompleteData>(json, "mission_completions");
		}
	}

	public bool CheckMissionCompletion(int missionID)
	{
		for (int index = 0; index < CompletedMissions.Count; index++)
		{
			if (CompletedMissions[index].MissionId == missionID)
			{
				return true;
			}
		}
		return false;
	}
	
	public Campaign GetCampaign(int CampaignID)
	{
		return _CampaignDS.FindByID(CampaignID);
	}

	public Mission GetMission(int MissionID)
	{
		return _MissionDS.FindByID(MissionID);
	}

	public List<Campaign> GetCampaigns()
	{
		return _CampaignDS.SelectAll();
	}

	public bool IsCampaignLocked(int CampaignID)
	{
		// A campaign counts as locked when the server list does not include it.
		foreach (ServiceCampaignData data in _CurrentCampaigns)
		{
			if (data.CampaignID == CampaignID)
				return false;
		}

		return true;
	}

	public bool IsLTECampaign(int CampaignID)
	{
		// Campaign IDs above 10000 count as LTE; unknown IDs return false.
		return GetCampaign(CampaignID) != null ? GetCampaign(CampaignID).ID > 10000 : false;
	}

	public List<Mission> CampaignMissions(int CampaignID)
	{
		List<Mission> missions = new List<Mission>();

		// Missions come back in the campaign's listed order.
		foreach (int missionID in _CampaignDS.FindByID(CampaignID).Missions)
		{
			missions.Add(_MissionDS.FindByID(missionID));
		}

		return missions;
	}

	public ServiceCampaignData UnlockedCampaignData(int CampaignID)
	{
		foreach (ServiceCampaignData data in _CurrentCampaigns)
		{
			if (data.CampaignID == CampaignID)
				return data;
		}

		return null; 
	}

	public ServiceMissionData UnlockedMissionData(int MissionID)
	{
		foreach (ServiceMissionData data in _CurrentMissions)
		{
			if (data.MissionID == MissionID)
				return data;
		}

		return null;
	}

	public List<ServiceMissionRewardData> GetMissionRewards(int MissionID, int Level)
	{
		// Returns rewards whose MinLevel equals the level exactly; the mission must be unlocked.
		return UnlockedMissionData(MissionID).Rewards.FindAll(x => x.MinLevel == Level);
	}

	public void StartMission(int missionID, Action<StartMissionResponse> callback)
	{
		// Recorded before the request so the next missions response can detect a mastery increase.
		LastMissionID = missionID;
		StartCoroutine(Service.StartMission(missionID, callback));
	}

	public bool IsUnseenMissionIntro(int MissionID)
	{
		// A missing key reads as 0, so an intro is unseen until MarkSeenMissionIntro stores 1.
		return PlayerPrefs.GetInt("mission_intro_" + MissionID) == 0;
	}

	public void MarkSeenMissionIntro(int MissionID)
	{
		PlayerPrefs.SetInt("mission_intro_" + MissionID, 1);
	}
	
	public bool IsUnseenMissionOutro(int MissionID)
	{
		return PlayerPrefs.GetInt("mission_outro_" + MissionID) == 0;
	}

	public void MarkSeenMissionOutro(int MissionID)
	{
		PlayerPrefs.SetInt("mission_outro_" + MissionID, 1);
	}

	public bool IsTutorialMission(int MissionID)
	{
		// IDs 1 to 6 are tutorial missions; 0 and negative IDs are not.
		return MissionID > 0 && MissionID <= LastTutorialMissionID;
	}
}
