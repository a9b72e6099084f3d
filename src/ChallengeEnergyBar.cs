/*
 * Shows a challenge's energy as a progress bar with a countdown to the next recharge. initialize
 * stores the challenge data and keeps the bar hidden until the energy icon loads. While the bar is
 * enabled, the events update message reloads its data, and a coroutine redraws it once a second.
 * Reload fetches the data again from the challenge manager by ID and sets it to null when the
 * challenge is gone, which stops further redraws.
 */
using System.Collections;
using System.Collections.Generic;
using static Managers;
using DorvaDex;
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;
using TMPro;
using UnityEngine;

public class ChallengeEnergyBar : tk2dUIProgressBar
{
	public AssetPrefab IconAsset;
	public TextMeshPro TimeText;
	public GameObject TimeFrame;

	private ServiceChallengeData model;
	private float rechargeTimeRemaining;
	
	public void initialize(ServiceChallengeData data)
	{
		model = data;
		gameObject.SetActive(false);
		
		if (model.EnergyAsset != null)
		{
			IconAsset.SetCallback((GameObject go) =>
			{
				gameObject.SetActive(true);
			});
			IconAsset.LoadAsset(model.EnergyAsset); 
		}
		
		RefreshEnergyDisplay(false);
		updateDisplay();
	}

	private void OnEnable()
	{
		Messenger.AddListener("EVENTS_UPDATED", Reload);
		Reload();
		
		StopCoroutine(TimerLoop());
        StartCoroutine(TimerLoop());
	}

	private void OnDisable()
	{
		Messenger.RemoveListener("EVENTS_UPDATED", Reload);
	}

	private void Reload()
	{
		if (model == null || model.ChallengeID == 0)
			return;
		
		model = Managers.Challenge.GetChallenge(model.ChallengeID) == null ? null : Managers.Challenge.GetChallenge(model.ChallengeID).ChallengeData;
		if (model != null)
		{
			MaxValue = model.MaxEnergy;
			Value = model.Energy;	
		}
	}

	private void RefreshEnergyDisplay(bool refreshModel = true)
	{
		// Update energy time
		if (model.Energy < model.MaxEnergy)
		{
			rechargeTimeRemaining = Mathf.Max(model.EnergyRechargeTime - Mathf.Max(GameTime.seconds - model.EnergyUpdateTime, 0), 0);
		}
		else
		{
			rechargeTimeRemaining = 0;
		}

		// Update energy display
		MaxValue = model.MaxEnergy;
		Value = model.Energy;
	}

	private IEnumerator TimerLoop()
	{
		while(true)
		{
			updateDisplay();
            yield return new WaitForSeconds(1f);
		}
	}

	private void updateDisplay()
	{
		if (model == null)
			return;

		int maxEnergy = model.MaxEnergy;
		// Once a full recharge period has passed since the last energy update, energy is shown as
		// full; otherwise the stored value is used.
		int currentEnergy = (GameTime.seconds - model.EnergyUpdateTime >= model.EnergyRechargeTime) ? maxEnergy : model.Energy;
		if (currentEnergy != Value)
		{
			// Coroutines cannot start on an inactive object, so the value is animated only while
			// the bar is active and is set directly otherwise.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(ValueTo(currentEnergy));	
			}
			else
			{
				Value = currentEnergy;
			}
		}
		
		// The time left is measured within the current recharge period: with a period of 600 and
		// 150 seconds elapsed, it is 600 − 150 % 600 = 450.
		long timeRemaining = currentEnergy >= model.MaxEnergy ? 0 : model.EnergyRechargeTime - (GameTime.seconds - model.EnergyUpdateTime) % model.EnergyRechargeTime;
		if (timeRemaining > 0)
		{
			TimeFrame.SetActive(true);
			int secTime = Mathf.FloorToInt(timeRemaining);
			// For example, 3725 seconds shows as 1:02:05, while 125 seconds shows as 2:05.
			if (secTime > 3600) // Format as h:mm:ss if time is more than 1 hour:
			{
				TimeText.text = string.Format("{0:D}:{1:D2}:{2:D2}", (secTime % 216000) / 3600, 
					                                                       ((secTime % 3600) / 60), 
			    	                                                           (secTime % 60));
			}
			else
			{
				TimeText.text = string.Format("{0:D}:{1:D2}", (secTime % 3600) / 60, (secTime % 60));
			}
		}
		else
		{
			TimeText.text = string.Empty;
			TimeFrame.SetActive(false);
		}
	}
}
