/*
 * Each frame copies the player's energy, or stamina when PVPEnergy is set, into a progress bar. It
 * also shows the seconds until the next recharge as minutes and seconds.
 */
using LanviMex;
using UnityEngine;

public class EnergyTimerView : MonoBehaviour {
    public tk2dUIProgressBar EnergyProgressBar;
    public TMPro.TextMeshPro EnergyTimerText;
    public bool PVPEnergy;

    private int RechargeTime = -1;

    void Update() {
        if (Managers.Player == null) {
            return;
        }

        int value = PVPEnergy ? Managers.Player.Stamina : Managers.Player.Energy;
        int maxValue = PVPEnergy ? Managers.Player.MaxStamina : Managers.Player.MaxEnergy;
        int rechargeTimeLeft = PVPEnergy ? Managers.Player.StaminaRechargeTimeLeft : Managers.Player.EnergyRechargeTimeLeft;
        if (EnergyProgressBar != null) {
            if (EnergyProgressBar.Value != value ||
                EnergyProgressBar.MaxValue != maxValue) {
                EnergyProgressBar.MinValue = 0;
                EnergyProgressBar.MaxValue = maxValue;
                EnergyProgressBar.Value = value;
            }
        }

        // The text is rebuilt only when the remaining seconds change, and it is hidden at zero or
        // below. For example, 125 seconds shows "2:05", and 3725 seconds also shows "2:05" because
        // whole hours are taken off first.
        if (EnergyTimerText != null && RechargeTime != rechargeTimeLeft) {
            RechargeTime = rechargeTimeLeft;

            if (RechargeTime > 0) {
                EnergyTimerText.gameObject.SetActive(true);
                EnergyTimerText.text = string.Format("{0:D}:{1:D2}", (RechargeTime % 3600) / 60, RechargeTime % 60);
            }
            else {
                EnergyTimerText.gameObject.SetActive(false);
            }
        }
    }
}
