/*
 * Queues achievement IDs from ACHIEVEMENT_PROGRESS_UPDATED messages and shows them one at a time
 * as a toast that slides between a hidden and an active position. OnAchievementUpdated adds each
 * new ID not already queued and starts ShowUpdated, whose isActive flag lets only one copy drain
 * the queue. The drain waits while a popup is open and stops on the combat, lobby and intro
 * screens, leaving the rest of the queue in place. A scene load resets the toast and starts
 * draining again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestToastNotification : MonoBehaviour {

	/// <summary>
	/// Created on demand by SetupAchievementList, because OnEnable can deliver messages before
	/// Start runs.
	/// </summary>
	private List<int> achievementsToDisplay;

	[SerializeField]
	private QuestView questView;

	[SerializeField]
	private Transform hiddenTransform;

	[SerializeField]
	private Transform activeTransform;

	[SerializeField]
	private float displayDuration = 4.0f;

	[SerializeField]
	private float animationDuration = 0.25f;

	private bool isActive;

	private void OnEnable()
	{
		Messenger<int>.AddListener("ACHIEVEMENT_PROGRESS_UPDATED", OnAchievementUpdated);
	}

	private void OnDisable()
	{
		Messenger<int>.RemoveListener("ACHIEVEMENT_PROGRESS_UPDATED", OnAchievementUpdated);
	}

	void Start()
	{
		SetupAchievementList();		
		isActive = false;
		this.questView.gameObject.SetActive(false);
		questView.SetOnShowInfo((int questID) =>
		{
			Messenger<int>.Broadcast("DISPLAY_ACHIEVEMENTS_POPUP", questID);
		});
	}

	void OnLevelWasLoaded()
	{
		// Kill all tween animations that could be playing since this object won't be destroyed upon scene change.
		Go.killAllTweensWithTarget(questView.transform);
		// The view is snapped back off-screen and hidden before queued achievements are shown in
		// the new scene.
		questView.transform.position = hiddenTransform.position;
		this.questView.gameObject.SetActive(false);
		StartCoroutine(ShowUpdated());
	}

	private void SetupAchievementList()
	{
		if(achievementsToDisplay == null)
		{
			achievementsToDisplay = new List<int>();
		}
	}

	void OnAchievementUpdated(int achievement_id)
	{
		SetupAchievementList();
		// Duplicates and achievements that are not new are not queued. ShowUpdated is still
		// started, so anything already waiting gets shown.
		if(!achievementsToDisplay.Contains(achievement_id) && Managers.Achievement.IsNewAchievement(achievement_id))
		{
			achievementsToDisplay.Add(achievement_id);
		}

		StartCoroutine(ShowUpdated());
	}

	IEnumerator ShowUpdated()
	{
		// Check if toast is already displaying an achievement
		if (isActive == true)
			yield break;

		// Returns before isActive is set, so an empty queue never blocks a later call.
		if(achievementsToDisplay == null || achievementsToDisplay.Count <= 0)
		{
			yield break;
		}

		isActive = true;

		yield return new WaitForSeconds(0.5f);
		while(achievementsToDisplay.Count > 0 && Managers.Screen.CurrentScreen != TScreen.Combat	
			// Combat > Result and Lobby > Intro scenes are special cases, 
			// achievements must wait until these screens finish their animations
			&& Managers.Screen.CurrentScreen != TScreen.Lobby 
			&& Managers.Screen.CurrentScreen != TScreen.Intro
			)
		{
			// While a popup is open, the achievement stays at the head of the queue and the check
			// repeats after one second.
			if (Managers.Popup.popupIsOpen == true)
				yield return new WaitForSeconds(1.0f);
			else {
				int achievement_id = achievementsToDisplay[0];
				achievementsToDisplay.RemoveAt(0);
				ServiceAchievementData achievementData = Managers.Achievement.GetAchievement(achievement_id);

				// An ID with no achievement data is dropped, and the loop moves on at once.
				if(achievementData == null)
				{
					continue;
				}

				questView.initialize(achievementData, true);
				
				this.questView.gameObject.SetActive(true);
				Show();
				Managers.Achievement.MarkOldAchievement(achievement_id);
				// Covers the slide-in plus the time on screen: with the default values, 0.25 + 4.0
				// = 4.25 seconds.
				yield return new WaitForSeconds(animationDuration + displayDuration);
				Hide();
				yield return new WaitForSeconds(animationDuration);
			}
		}
		// Cleared when the queue empties or a blocking screen is reached, so the next message or
		// scene load can start a new drain.
		isActive = false;
	}

	private void Show()
	{
		// The view starts from the hidden position, so the slide-in always runs from off-screen
		// even if the last slide-out did not finish.
		questView.transform.position = hiddenTransform.position;
		
		questView.TitleText.text = questView.TitleText.text;

		// Toggles questView to positional in scene
		Go.addTween(new GoTween(questView.transform, animationDuration, 
		                        new GoTweenConfig().position(activeTransform.position).setEaseType(GoEaseType.QuadOut)));
		
		// Tween the progress bar
		questView.AnimateProgress();
		Managers.Audio.PlaySound("UI/lanvimex_quest_progress");
	}

	private void Hide()
	{
		Go.addTween(new GoTween(questView.transform, animationDuration, 
		                        new GoTweenConfig().position(hiddenTransform.position).setEaseType(GoEaseType.QuadIn)));
	}
}
