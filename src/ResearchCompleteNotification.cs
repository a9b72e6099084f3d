using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// Badge shown only while a research result in slot 1 or 2 is ready to collect; while research is
/// still running, it waits for the shorter timer.
/// </summary>
public class ResearchCompleteNotification : MonoBehaviour
{
    private bool researchPending = false;
    private float researchTimeRemaining = 0f;

    void Awake()
    {
        researchPending = false;
        researchTimeRemaining = 0f;
        Refresh();
    }

    void Update()
    {
        if (researchTimeRemaining > 0)
        {
            researchTimeRemaining -= Time.deltaTime;
            if (researchTimeRemaining <= 0f)
            {
                // refresh the view to toggle on the icon
                Refresh();
            }
        }
    }

    public void Refresh()
    {
        // Hidden first so it stays off unless a slot is found with no time left. Only the children
        // are hidden, so Update keeps counting down.
        transform.SetChildrenActive(false);

        if (Managers.Combo.GetResearchedCombo(1) != null)
        {
            researchPending = true;
            researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(1);
            if (researchPending && researchTimeRemaining == 0)
            {
                transform.SetChildrenActive(true);
                return;
            }
        }

        if (Managers.Combo.GetResearchedCombo(2) != null)
        {
            researchPending = true;
            // With both slots busy, the shorter of the two times is kept, so the badge reappears
            // when the first one finishes.
            researchTimeRemaining = Managers.Combo.GetResearchedCombo(1) != null
                ? Mathf.Min(researchTimeRemaining, Managers.Combo.GetResearchTimeLeft(2))
                : Managers.Combo.GetResearchTimeLeft(2);
            if (researchPending && researchTimeRemaining == 0)
            {
                transform.SetChildrenActive(true);
                return;
            }
        }
    }
}
