/*
 * Shows the current PVE event, or the PVP event when there is no PVE one, with the name of its
 * first campaign and a countdown in whole seconds. It hides itself when no event has time left or
 * when the countdown runs out. SetOnTap stores the action that OnTap invokes.
 */
using System;
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LTEButton : MonoBehaviour
{
	public TextMeshPro EventNameText;
	public TextMeshPro TimeRemainingText;
	
	private int eventTimeRemaining;
	private float elapsedTime;
	private Action _OnTap;
	private ServiceEventData _event;
	private int _eventCampaignID;
	
	#region MonoBehaviour
	private void Start()
	{
		_event = Managers.Events.CurrentPVEEvent ? Managers.Events.CurrentPVEEvent : Managers.Events.CurrentPVPEvent;
		// Campaign ID 0 is used when there is no event or the event lists no campaigns.
		_eventCampaignID = _event != null && _event.Campaigns.Count > 0 ? _event.Campaigns[0] : 0;
		if (_event && Managers.Events.EventTimeLeft(_event.EventID) > 0)
		{
			gameObject.SetActive(true);
			Campaign currentEvent = Managers.Mission.GetCampaign(_eventCampaignID);
			if (EventNameText != null && currentEvent != null)
				EventNameText.text = currentEvent.Name;

			eventTimeRemaining = Managers.Events.EventTimeLeft(_event.EventID);
			showTimeRemaining();
		}
		else
		{
			gameObject.SetActive(false);
			eventTimeRemaining = 0;
		}
		elapsedTime = 0f;
	}

	private void Update()
	{
		if(eventTimeRemaining > 0)
		{
			elapsedTime += Time.deltaTime;
			// Whole seconds are counted from deltaTime and the remainder is kept: two frames of
			// 0.6 s reach 1.2, take off one second and carry 0.2.
			if(elapsedTime > 1f)
			{
				eventTimeRemaining--;
				elapsedTime -= 1f;
				if (eventTimeRemaining > 0)
				{
					showTimeRemaining();
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
		}
	}
	
	private void showTimeRemaining()
	{
		ScreenUtil.ShowCountdown(TimeRemainingText, eventTimeRemaining, LocalizationUtil.LocalizeUI("Ended"), string.Empty, true, true);
	}
	#endregion
	
	#region Interaction
	public void SetOnTap(Action onTap)
	{
		_OnTap = onTap;
	}
	
	public void OnTap()
	{
		if (_OnTap != null)
			_OnTap();
	}
	#endregion
}
