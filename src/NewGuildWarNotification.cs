/*
 * Badge for a current guild war that is active, unseen and not yet ended. If no war data is loaded
 * at Awake, it requests the status and leaves the check to the EVENTS_UPDATED listener.
 */
using UnityEngine;

public class NewGuildWarNotification : MonoBehaviour {
	private ServiceEventData _guildWarEventData;

	void Awake () {
		gameObject.SetActive(false);
		if (Managers.GuildWar.CurrentGuildWar != null) {
			Refresh();
		} else {
			Managers.GuildWar.GetGuildWarStatus(null);
		}
		Messenger.AddListener("EVENTS_UPDATED", Refresh);
	}
	
	void OnDestroy() {
		Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
	}

	void Refresh() {
		bool active = Managers.GuildWar.GuildWarActive && Managers.GuildWar.CurrentGuildWar != null && !Managers.GuildWar.HasSeenGuildWar(Managers.GuildWar.CurrentGuildWar.EventID);
		active = active && Managers.GuildWar.CurrentGuildWar.EndTime > DorvaDex.AbstractManagers.GameTime.seconds;
		gameObject.SetActive(active);
	}
}
