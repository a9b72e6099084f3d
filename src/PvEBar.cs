/*
 * Keeps a progress bar in step with the player's energy and shows the time left until energy
 * recharges. Update polls the player each frame. It rewrites the timer text only when the
 * remaining seconds change, and it calls updateDisplay when the bar's max or value no longer
 * matches the player. updateDisplay also runs on Start and on each COMBAT_STARTED message. It sets
 * the value directly the first time and animates after that through AnimateUpdate.
 */
using UnityEngine;
using System.Collections;
using System;
using LanviMex.Data;

public class PvEBar : tk2dUIProgressBar {
    public TMPro.TextMeshPro TimeText;
    public GameObject TimeFrame;

    private System.Action _OnTap;

    private bool isAnimating = false;
    /// <summary>
    /// Starts at -1 so that the first Update with a real recharge time sees a change and writes the
    /// timer text.
    /// </summary>
    private int rechargeTime = -1;
    private bool firstUpdate = true;

	void Awake()
	{
		Messenger<ServiceCombatData>.AddListener("COMBAT_STARTED", updateDisplay);
	}
	
	void OnDestroy()
	{
		Messenger<ServiceCombatData>.RemoveListener("COMBAT_STARTED", updateDisplay);
	}

	void Start()
	{
		updateDisplay();
	}
	
	void Update()
	{
		// we hit this function before player object is spawned.
		if (Managers.Player == null)
			return;
		
		if (rechargeTime != Managers.Player.EnergyRechargeTimeLeft) {
			rechargeTime = Managers.Player.EnergyRechargeTimeLeft;
			
			if (rechargeTime > 0)
			{
				TimeFrame.SetActive(true);
				if (rechargeTime > 3600) {
                    // Over an hour, the timer is shown as hours:minutes:seconds. For example, 3725
                    // seconds gives 1:02:05. Shorter times use minutes:seconds, so 125 seconds
                    // shows as 2:05.
                    TimeText.text = String.Format("{0:D}:{1:D2}:{2:D2}", rechargeTime % (3600 * 60) / 3600, rechargeTime % 3600 / 60, rechargeTime % 60);
                }
                else {
                    TimeText.text = String.Format("{0:D}:{1:D2}", rechargeTime % (3600) / 60, rechargeTime % 60);
                }
			} else {
                TimeText.text = string.Empty;
                TimeFrame.SetActive(false);
            }
			
		}
		
		// The isAnimating check stops a new animation from starting every frame while ValueTo is
		// still moving the bar toward the player's energy.
		if (!isAnimating && (MaxValue != Managers.Player.MaxEnergy || Value != Managers.Player.Energy))
		{
			updateDisplay();
		}
	}
	
	public void OnTap()
	{
		// While energy is below max, a tap opens the recharge popup with Init(false). The _OnTap
		// callback runs only when the bar is full and a callback is set.
		if (Managers.Player.Energy < Managers.Player.MaxEnergy)
		{
            Managers.Popup.Load<RechargePopup>().Init(false).Show();
		}
		else if (_OnTap != null)
		{
			_OnTap();
		}
	}

	private void updateDisplay(ServiceCombatData combatData = null)
	{
		MaxValue = Managers.Player.MaxEnergy;
		
		// The first update jumps straight to the current energy so the bar does not animate up
		// from its scene value.
		if (firstUpdate) {
			Value = Managers.Player.Energy;
			firstUpdate = false;
		} else {
			StartCoroutine(AnimateUpdate());
		}
	}

	private IEnumerator AnimateUpdate()
	{
		// isAnimating stays true until the base bar's ValueTo coroutine finishes, which lets
		// Update compare values again.
		isAnimating = true;
        yield return StartCoroutine(ValueTo(Managers.Player.Energy));
        isAnimating = false;
	}
}
