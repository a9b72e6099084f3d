/*
 * Badge that counts unseen achievements plus unseen progress and is rechecked on
 * ACHIEVEMENTS_UPDATED. It hides at zero; otherwise it writes the total to a child named Text.
 */
using UnityEngine;
using TMPro;

public class NewQuestNotificationView : MonoBehaviour {
	void Awake () {
		Refresh();
		Messenger.AddListener("ACHIEVEMENTS_UPDATED", OnAchievementsUpdated);
	}

	void OnDestroy() {
		Messenger.RemoveListener("ACHIEVEMENTS_UPDATED", OnAchievementsUpdated);
	}

	void OnAchievementsUpdated() {
		Refresh();
	}

	public void Refresh() {
		var totalNotifications = Managers.Achievement.UnseenAchievementCount() + Managers.Achievement.UnseenProgressCount();
		if (totalNotifications == 0) {
			gameObject.SetActive(false);
		} else {
			gameObject.SetActive(true);
			TextMeshPro countText = transform.FindChild("Text").GetComponent<TextMeshPro>();
			if (countText != null) {
				countText.text = totalNotifications.ToString();
			}
		}
	}
}
