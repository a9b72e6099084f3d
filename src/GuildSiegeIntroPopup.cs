/*
 * Shows a siege introduction driven by tutorial messages rather than by its own input. It
 * subscribes to "TUTORIAL_ACTION" while the object exists. An "advanceSiegeIntro" action slides
 * the step strip to the next step, and "hideSiegeIntro" closes the popup.
 */
using LanviMex.Data;
using UnityEngine;

public class GuildSiegeIntroPopup : Popup
{
    public GameObject StepScoller;

    private int _stepIndex;

    public GuildSiegeIntroPopup()
    {
    }

    private void Awake()
    {
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", new _MessengerCallbacks.Callback<TutorialAction>(this.OnTutorialAction));
    }

    private void OnDestroy()
    {
        // A new delegate built from the same target and method compares equal, so this removes the
        // listener added in Awake.
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", new _MessengerCallbacks.Callback<TutorialAction>(this.OnTutorialAction));
    }

    public GuildSiegeIntroPopup Init()
    {
        base.Init();
        this._stepIndex = 0;
        return this;
    }

    private void OnTutorialAction(TutorialAction action)
    {
        string name = action.Name;
        if (name == "advanceSiegeIntro")
        {
            GoTweenChain goTweenChain = new GoTweenChain();
            // Both tweens are relative: x moves by -5.5 and then by +0.5, a net shift of -5 per
            // advance over 0.25 seconds.
            goTweenChain.append(new GoTween(this.StepScoller.transform, 0.15f, (new GoTweenConfig()).localPosition(new Vector3(-5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null));
            goTweenChain.append(new GoTween(this.StepScoller.transform, 0.1f, (new GoTweenConfig()).localPosition(new Vector3(0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
            goTweenChain.play();
        }
        else if (name == "hideSiegeIntro")
        {
            base.Hide();
        }
    }
}
