/*
 * Badge for challenge events that have started and not ended, and whose dialog has not been shown
 * yet; both time checks are strict. With a ChallengeID set, it checks only that challenge.
 * Otherwise it shows if any challenge event qualifies. It rechecks on EVENTS_UPDATED and whenever
 * ChallengeID is assigned.
 */
using UnityEngine;

public class NewChallengeNotification : MonoBehaviour {
	private ServiceEventData _challengeData;

	private int _challengeID;
	public int ChallengeID  {
		get {
			return _challengeID;
		}
		set {
			_challengeID = value;
			_challengeData = Managers.Challenge.GetChallenge(_challengeID);
			Refresh();
		}
	}

	void Awake () {
		Refresh();
		Messenger.AddListener("EVENTS_UPDATED", Refresh);
	}
	
	void OnDestroy() {
		Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
	}
	
	void Refresh() {
		// Hidden first, so the badge appears only when one of the checks below passes.
		gameObject.SetActive(false);
		if (_challengeID != 0 && _challengeData != null) {
			bool seenDialog = Managers.Challenge.HasDisplayedDialog(ChallengeID);
			bool started = (DorvaDex.AbstractManagers.GameTime.seconds > _challengeData.StartTime);
			bool ended = (DorvaDex.AbstractManagers.GameTime.seconds > _challengeData.EndTime);
			gameObject.SetActive(!seenDialog && started && !ended);
		} else {
			foreach (ServiceEventData _challengeData in Managers.Challenge.GetChallengeEvents()) {
				bool seenDialog = Managers.Challenge.HasDisplayedDialog(_challengeData.ChallengeData.ChallengeID);
				bool started = (DorvaDex.AbstractManagers.GameTime.seconds > _challengeData.StartTime);
				bool ended = (DorvaDex.AbstractManagers.GameTime.seconds > _challengeData.EndTime);
				if (!seenDialog && started && !ended) {
					gameObject.SetActive(true);
					break;
				}
			}
		}
	}
}
