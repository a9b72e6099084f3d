/*
 * Lists challenge events through Managers.Events, finds one by challenge ID, and starts a
 * challenge through a service coroutine. It also records in PlayerPrefs, per challenge, whether
 * its dialog has been shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[AddComponentMenu("Tyrant/Managers/Challenge Manager")]
public class ChallengeManager : GameManager
{
	public override void Startup() {
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown() {
		_status = TManagerStatus.Shutdown;
	}

	public List<ServiceEventData> GetChallengeEvents()
	{
		return Managers.Events.GetChallenges();
	}

	public ServiceEventData GetChallenge(int ChallengeID)
	{
		// Returns null when no event has a matching challenge ID.
		return GetChallengeEvents().Find(x => x.ChallengeData.ChallengeID == ChallengeID);
	}

	public void StartChallenge(int challengeID, Action<StartChallengeResponse> callback)
	{
		StartCoroutine(Service.StartChallenge(challengeID, callback));
	}

	public bool HasDisplayedDialog(int challengeID)
	{
		// Uses the key "challengeDialog." plus the ID. SetDisplayedDialog stores 1, and any stored
		// value above 0 counts as shown.
		return PlayerPrefs.GetInt("challengeDialog."+challengeID, 0) > 0;
	}

	public void SetDisplayedDialog(int challengeID)
	{
		PlayerPrefs.SetInt("challengeDialog."+challengeID, 1);
	}
}
