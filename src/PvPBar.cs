/*
 * Stamina counterpart of the energy bar. Update polls the player's stamina and recharge time each
 * frame, reformats the countdown only when the seconds change, and calls updateDisplay when the
 * bar's max or value drifts from the player. The first display sets the value directly. Later ones
 * animate, guarded by isAnimating. A tap opens the recharge popup with Init(true) while stamina is
 * below max; otherwise it runs the callback given to SetOnTap.
 */
using UnityEngine;
using System;
using System.Collections;
using LanviMex.Data;

public class PvPBar : tk2dUIProgressBar {
	public TMPro.TextMeshPro TimeText;
	public GameObject TimeFrame;
	
	private System.Action _OnTap;
	
	private bool isAnimating = false;
	/// <summary>
	/// -1 makes the first Update with a non-negative recharge time count as a change and refresh
	/// the text.
	/// </summary>
	private int rechargeTime = -1;
	private bool firstUpdate = true;

#region UNITY_CALLBACKS
	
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
		
		if (rechargeTime != Managers.Player.StaminaRechargeTimeLeft) {
			rechargeTime = Managers.Player.StaminaRechargeTimeLeft;
			
			if (rechargeTime > 0)
			{
				// For example, 3725 seconds shows as 1:02:05, while 125 seconds uses the shorter
				// form and shows as 2:05.
				if (rechargeTime > 3600)
					TimeText.text = String.Format("{0:D}:{1:D2}:{2:D2}", rechargeTime % (3600 * 60) / 3600, rechargeTime % 3600 / 60, rechargeTime % 60);
				else
					TimeText.text = String.Format("{0:D}:{1:D2}", rechargeTime % (3600) / 60, rechargeTime % 60);
			} else {
				TimeText.text = string.Empty;
				TimeFrame.SetActive(false);
			}
			
		}
		
		// Skipped while an animation is running, so a bar moving toward the player's stamina is
		// not restarted each frame.
		if (!isAnimating && (MaxValue != Managers.Player.MaxStamina || Value != Managers.Player.Stamina))
		{
			updateDisplay();
		}
	}
	
#endregion
#region PUBLIC_METHODS
	
	/// <summary>
	/// The stored action is what OnTap runs on a full bar. Passing null makes full-bar taps do
	/// nothing.
	/// </summary>
	public void SetOnTap(System.Action onTap)
	{
		_OnTap = onTap;
	}
	
	public void OnTap()
	{
		if (Managers.Player.Stamina < Managers.Player.MaxStamina)
		{
            Managers.Popup.Load<RechargePopup>().Init(true).Show();
		}
		else if (_OnTap != null)
		{
			_OnTap();
		}
	}
	
#endregion
#region PRIVATE_METHODS
	
	private void updateDisplay(ServiceCombatData combatData = null)
	{
		MaxValue = Managers.Player.MaxStamina;
		
		// The first call sets the value immediately. Every later call, including those from
		// COMBAT_STARTED, animates from the current value.
		if (firstUpdate) {
			Value = Managers.Player.Stamina;
			firstUpdate = false;
		} else {
			StartCoroutine(AnimateUpdate());
		}
	}
	
	private IEnumerator AnimateUpdate()
	{
		isAnimating = true;
        yield return StartCoroutine(ValueTo(Managers.Player.Stamina));
        isAnimating = false;
	}
	
#endregion
}
