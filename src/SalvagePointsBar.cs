/*
 * Shows the player's salvage points on a `Counter`. `Start` sets the value directly, and each
 * "PLAYER_CURRENCY_UPDATED" message animates it to the new total while `AutoUpdate` is on. The
 * `Pulse` methods build and play a short scale-and-flash effect on the icon.
 */
using UnityEngine;
using System.Timers;

public class SalvagePointsBar : Counter {

    public tk2dSprite Icon;
    public tk2dSprite IconOverlay;
    /// <summary>
    /// When false, currency updates leave the shown number unchanged.
    /// </summary>
    public bool AutoUpdate = true;

	// Use this for initialization
	void Awake()
    {
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

    // Use this for initialization
    void Start()
    {
		count = Managers.Player.SalvagePoints;
    }

    public void updateCurrencyDisplay()
    {
        // Update Display
        if (AutoUpdate)
        {
			AnimateCount(Managers.Player.SalvagePoints, 0.1f, 1f);
        }
    }

    public float Pulse()
    {
        AbstractGoTween pulse = PulseTween();
        pulse.play();

        // The length is returned so a caller can wait for the pulse to finish.
        return pulse.duration;
    }

    public AbstractGoTween PulseTween()
    {
        GoTweenFlow flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;
        // The timeline runs as follows. From 0 to 0.05 s the icon shrinks to 0.8. From 0.05 to
        // 0.20 s it grows to 1.5 while the overlay fades to white. From 0.20 to 0.30 s it returns
        // to 1 and the overlay fades to clear.
        flow.insert(0f,
            new GoTween(Icon.transform, 0.05f, new GoTweenConfig().scale(0.8f)
                .setEaseType(GoEaseType.QuadIn)));
        flow.insert(0.05f,
            new GoTween(Icon.transform, 0.15f, new GoTweenConfig().scale(1.5f)
                .setEaseType(GoEaseType.QuadOut)));
        flow.insert(0.05f,
            new GoTween(IconOverlay, 0.15f, new GoTweenConfig().colorProp("color", Color.white)
              .setEaseType(GoEaseType.QuadOut)));
        flow.insert(0.20f,
            new GoTween(Icon.transform, 0.1f, new GoTweenConfig().scale(1f)
                .setEaseType(GoEaseType.QuadInOut)));
        flow.insert(0.20f,
            new GoTween(IconOverlay, 0.10f, new GoTweenConfig().colorProp("color", Color.clear)
                .setEaseType(GoEaseType.QuadInOut)));

        return flow;

    }
}
