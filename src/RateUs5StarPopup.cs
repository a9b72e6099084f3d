/*
 * A review prompt that shows a star panel first, then swaps in either a forum panel or a rate
 * panel. Init adds one to num_review_shown in PlayerPrefs each time it runs. Choosing to rate or
 * to give feedback hides the popup and sets that count to ReviewMaxCount plus 100.
 */
using UnityEngine;

public class RateUs5StarPopup : Popup
{
    public GameObject StarContent;
    public GameObject ForumContent;
    public GameObject RateContent;

    public RateUs5StarPopup Init()
    {
        base.Init();

        StarContent.SetActive(true);
        ForumContent.SetActive(false);
        RateContent.SetActive(false);

        int count = PlayerPrefs.GetInt("num_review_shown");
        PlayerPrefs.SetInt("num_review_shown", ++count);
        return this;
    }

    /// <summary>
    /// With touch off, scales up to 1.1 over 0.1s, swaps the star panel for the forum panel at the
    /// peak, then scales back to 1 before touch is turned back on. SwitchToRate does the same for
    /// the rate panel.
    /// </summary>
    public System.Collections.IEnumerator SwitchToForum()
    {
        IsTouchEnabled = false;

        Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig()
            .scale(1.1f)
            .setEaseType(GoEaseType.BackOut)
        ));

        yield return new WaitForSeconds(0.1f);

        StarContent.SetActive(false);
        ForumContent.SetActive(true);

        Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig()
            .scale(1)
            .setEaseType(GoEaseType.Linear)
        ));

        yield return new WaitForSeconds(0.1f);

        IsTouchEnabled = true;
    }

    public System.Collections.IEnumerator SwitchToRate()
    {
        IsTouchEnabled = false;

        Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig()
            .scale(1.1f)
            .setEaseType(GoEaseType.BackOut)
        ));

        yield return new WaitForSeconds(0.1f);

        StarContent.SetActive(false);
        RateContent.SetActive(true);

        Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig()
            .scale(1)
            .setEaseType(GoEaseType.Linear)
        ));

        yield return new WaitForSeconds(0.1f);

        IsTouchEnabled = true;
    }

    public void GoToRate()
    {
        Hide();
        PlayerPrefs.SetInt("num_review_shown", Managers.Player.ConfigData.ReviewMaxCount + 100);
        EtceteraAndroid.openReviewPageInPlayStore(false);
    }

    public void GoToForum()
    {
        Hide();
        PlayerPrefs.SetInt("num_review_shown", Managers.Player.ConfigData.ReviewMaxCount + 100);

        // A non-empty configured link opens in a web view. Otherwise ReviewFeedbackToForum picks
        // the forums window or the support window.
        if (Managers.Player.ConfigData.ReviewFeedbackLink != string.Empty)
        {
            EtceteraAndroid.showWebView(Managers.Player.ConfigData.ReviewFeedbackLink);
        }
        else if (Managers.Player.ConfigData.ReviewFeedbackToForum)
        {
            KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("forums");
        }
        else
        {
            KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("support");
        }
    }
}
