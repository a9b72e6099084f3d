/*
 * Shows a leader reward with an XP gain and the leader's lock state. init works back from the
 * commander's level and XP to where they stood before the gain, then sets the progress bar to that
 * earlier point. AnimateRoutine later tweens the bar to the new level and XP. Lock visuals depend
 * on whether the deck holds the commander unlocked.
 */
using UnityEngine;
using System.Collections;
using LanviMex.Utils;

public class LeaderTokenReward : MonoBehaviour
{

    public HeroXPProgressBar    Progress;
    public tk2dSprite           LeaderPicture;
    public tk2dSprite           LeaderIcon;
    public GameObject           Lock;
    public TMPro.TextMeshPro    Text;
    public TMPro.TextMeshPro    LockMessageText;
    private int                 _xp;
    private int                 _oldLevel;
    private int                 _oldXP;
    private int                 _newLevel;
    private int                 _newXP;
    private ServiceDeckCommanderData    _leaderData;
    private bool isLocked;

    /// <summary>
    /// Reapplies the lock state that init may have already stored.
    /// </summary>
    void Start()
    {
        if (Lock != null)
        { 
            Lock.SetActive(isLocked);
        }
        if (isLocked && LeaderIcon != null)
        {
            ScreenUtil.SetGreyShader(LeaderIcon.GetComponent<MeshRenderer>());
        }
    }

    /// <summary>
    /// Builds commander data at level 1 holding exactly the given XP, so the earlier XP works out
    /// to 0.
    /// </summary>
    public void init(LanviMex.Data.Card leaderData, int xp)
    {
        // forge a leader.
        ServiceDeckCommanderData leader = new ServiceDeckCommanderData();

        leader.CardID = leaderData.ID;
        leader.Level = 1;
        leader.XP = xp;

        this.init(leader, xp);
    }

    public void init(ServiceDeckCommanderData leaderData, int xp)
    {
        if (Text != null)
            Text.text = xp > 1 ? "+" + xp : string.Empty;
        _leaderData = leaderData;
        _newLevel = _leaderData.Level;
        _newXP = _leaderData.XP;
        _oldXP = _newXP - xp;
        _oldLevel = _newLevel;
        // Walks down the levels, adding each lower level's max XP to the negative earlier XP until
        // it reaches that level's base XP. For example, level 3 with 10 XP and a gain of 50 starts
        // at -40 and adds level 2's max XP. When the new level is 1, the loop does not run and the
        // earlier XP stays negative.
        if (_oldXP < 0)
        {
            for (int i = _newLevel - 1; i > 0; --i)
            {
                _oldXP += Managers.Card.CommanderLevelMaxXP(i);
                _oldLevel = i;
                if (_oldXP >= Managers.Card.CommanderLevelBaseXP(i))
                {
                    break;
                }
            }
        }
        if (Progress != null)
            Progress.Init(_oldLevel, _oldXP, Managers.Card.GetCardByID(leaderData.CardID).maxLevel);
        ScreenUtil.SetSprite(LeaderPicture, _leaderData.BaseCard.LeaderPictureToken, _leaderData.BaseCard.BundleID, "LeadersBosses", null);
        if (LeaderIcon != null)
        {
            ScreenUtil.SetSprite(LeaderIcon, _leaderData.BaseCard.LeaderPictureHUD, _leaderData.BaseCard.BundleID, "LeadersBosses", null);
        }

        ServiceCommanderUnlockData unlockLeader =  Managers.Card.GetCommanderUnlockData(leaderData.CardID);
        ServiceDeckCommanderData commander = Managers.Deck.GetCommander(leaderData.CardID);

        // Locked when the deck has no such commander or it is not unlocked. The lock message shows
        // only when the unlock data does not mark the leader as a reward.
        if (commander == null || !commander.IsUnlocked)
        {
            if (Lock != null)
                Lock.SetActive(true);
            if (LockMessageText != null)// active only for boss leaders 
                LockMessageText.gameObject.SetActive(!unlockLeader.IsReward);
            if (LeaderIcon != null)
            {
                ScreenUtil.SetGreyShader(LeaderIcon.GetComponent<MeshRenderer>());
            }
            isLocked = true;
        }
        else
        {
            if (Lock != null)
                Lock.SetActive(false);
            if (LockMessageText != null)
                LockMessageText.gameObject.SetActive(false);
            isLocked = false;
        }
    }

    /// <summary>
    /// Requires init to have run first and Progress to be assigned.
    /// </summary>
    public IEnumerator AnimateRoutine()
    {
        yield return StartCoroutine(Progress.ValueTo(_newLevel, _newXP));
    }
}
