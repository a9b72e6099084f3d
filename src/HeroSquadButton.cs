/*
 * While enabled, checks every second for a current hero squad event. It shows the event's
 * remaining time, or hides the timer frame when there is no event.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using static DorvaDex.AbstractManagers;

public class HeroSquadButton: MonoBehaviour
{
	public GameObject TimerFrame;
	public TextMeshPro TimerText;

	void OnEnable()
	{
		// Started on every enable; deactivating the GameObject stops the loop.
		StartCoroutine(HeroSquadEventTimer());
	}

	IEnumerator HeroSquadEventTimer()
	{
		while (true)
		{
			ServiceEventData squad = Managers.Events.CurrentHeroSquadEvent;
			if (squad == null)
			{
				TimerFrame.gameObject.SetActive(false);
			}
			else
			{
				TimerFrame.gameObject.SetActive(true);
				long timeLeft = squad.EndTime - GameTime.seconds;
				LanviMex.Utils.ScreenUtil.ShowCountdown(TimerText, timeLeft, "", "", true);
			}
			
			yield return new WaitForSeconds(1);
		}
	}
}
