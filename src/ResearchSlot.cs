/*
 * Drives one research pod, picked by `Index`, through the states locked, empty, in progress and
 * complete. `Refresh` reads the combo manager's research for this slot and the player's slot
 * limit, then sets the text, buttons, progress fill and animator state to match. `Update` redraws
 * each whole second during research and keeps redrawing once the local timer runs out, until the
 * manager reports zero time. `OpenDoor` and `CloseDoor` play the reveal and start animations in
 * coroutines and then call back with the slot.
 */
using LanviMex.Data;
using System.Collections;
using System;
using TMPro;
using UnityEngine;

public class ResearchSlot : MonoBehaviour
{
    public enum ResearchStatus
    {
        locked,     // door is closed; requires placeholder icon
        empty,      // door is open; requires recipe selection
        inProgress, // door is closed; requires countdown
        complete    // door is open; requires there be an active combo to grab
    };

    public Animator PodAnimator;
    public TextMeshPro StatusText;
    public GameObject Speedup;
    public TextMeshPro TimeText;
    public tk2dSprite Lock;
    public tk2dSprite StatusButton;
    public tk2dSprite ProgressFill;
    public tk2dSprite ProgressEdge;
    public tk2dUIMask ProgressMask;

    public ResearchStatus Status { get; private set; }

    /// <summary>
    /// Called with this slot when it is clicked, through `OnClickHandler`.
    /// </summary>
    public Action<ResearchSlot> OnClick { get; set; }

    /// <summary>
    /// Turns input on or off by enabling the UI item component on the same object.
    /// </summary>
    public bool touchEnabled
    {
        get { return GetComponent<tk2dUIItem>().enabled; }
        set { GetComponent<tk2dUIItem>().enabled = value; }
    }

    private float researchTimeRemaining;
    /// <summary>
    /// Local X limits of the progress mask. `Refresh` maps research progress from 0 to 1 linearly
    /// between them.
    /// </summary>
    public float ProgressMinPosX = -.92f;
    public float ProgressMaxPosX = .93f;
    /// <summary>
    /// Research slot number, counted from 1. It is used both to query the combo manager and to
    /// compare with `MaxResearchSlots`.
    /// </summary>
    public int Index = 1;

    void Start()
    {
        researchTimeRemaining = 0;

        Refresh();

        // The in-progress animation is started only here, so a slot that starts out mid-research
        // shows it straight away.
        if (Status == ResearchStatus.inProgress)
        {
            PodAnimator.Play("ResearchInProgress");
        }
    }

    void Update()
    {
        if ( Status == ResearchStatus.inProgress && researchTimeRemaining > 0)
        {
            // Redraws only when the whole-second part is about to drop, before the decrement is
            // applied.
            if (Mathf.Floor(researchTimeRemaining - Time.deltaTime) < Mathf.Floor(researchTimeRemaining))
            {
                Refresh();
            }
            researchTimeRemaining -= Time.deltaTime;

        }
        else if (Status == ResearchStatus.inProgress)
        {
            // Once the local timer is used up but the status is still in progress, this refreshes
            // every frame until the manager returns 0 and the slot becomes complete.
            Refresh();
        }
    }

    public void Refresh()
    {
        if (Managers.Combo.GetResearchedCombo(Index) != null)
        {
            researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(Index);
            // Research is done only when the manager reports exactly zero time left.
            if (researchTimeRemaining == 0)
            {
                StatusText.gameObject.SetActive(true);
                StatusText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Research_Ready", string.Empty);
                Lock.gameObject.SetActive(false);
                Speedup.SetActive(false);
                StatusButton.SetSprite("Research_Menu_green_button");
                ProgressFill.gameObject.SetActive(false);
                ProgressEdge.gameObject.SetActive(false);
                Status = ResearchStatus.complete;

                PodAnimator.Play("ResearchComplete");
            }
            else
            {
                researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(Index);

                TimeSpan time = TimeSpan.FromSeconds(researchTimeRemaining);

                StatusText.gameObject.SetActive(false);
                Speedup.SetActive(true);             
                TimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
                Lock.gameObject.SetActive(false);
                StatusButton.SetSprite("Research_Menu_grey_button");
                ProgressFill.gameObject.SetActive(true);

                // set the amount to fill
                Combo combo = Managers.Combo.GetResearchedCombo(Index);
                float totalTime = Managers.Combo.GetResearchTime(combo);
                // The fraction done, e.g. 150 s left of 600 gives 0.75. The mask X is then -0.92 +
                // 1.85 × 0.75 ≈ 0.47.
                float delta = (totalTime - researchTimeRemaining) / totalTime;
                float range = ProgressMaxPosX - ProgressMinPosX;
                // Clamps to the left limit if the time left exceeds the total time, which would
                // make the fraction negative.
                float newPos = Mathf.Max(ProgressMinPosX + range * delta, ProgressMinPosX);

                // The edge sprite is hidden when the fill is less than 5% or more than 95% done.
                ProgressEdge.gameObject.SetActive(delta > .05f && delta < .95f);
                ProgressMask.transform.localPosition = new Vector3(newPos, ProgressMask.transform.localPosition.y, ProgressMask.transform.localPosition.z);
                ProgressEdge.transform.localPosition = new Vector3(newPos, ProgressEdge.transform.localPosition.y, ProgressEdge.transform.localPosition.z);

                Status = ResearchStatus.inProgress;
            }
        }
        else
        {
            StatusText.gameObject.SetActive(true);
            Speedup.SetActive(false);

            // Slots numbered above the player's limit are locked. With a limit of 1, slot 2 is
            // locked.
            if (Index > Managers.Player.MaxResearchSlots)
            {
                StatusText.text = string.Empty;
                Speedup.SetActive(false);
                Lock.gameObject.SetActive(true); 
                StatusButton.SetSprite("Research_Menu_grey_button");
                ProgressFill.gameObject.SetActive(false);
                ProgressEdge.gameObject.SetActive(false);
                Status = ResearchStatus.locked;

                PodAnimator.Play("Locked");
            }
            else
            {
                StatusText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Research", string.Empty);
                Speedup.SetActive(false);
                Lock.gameObject.SetActive(false);
                StatusButton.SetSprite("Research_Menu_blue_button");
                ProgressFill.gameObject.SetActive(false);
                ProgressEdge.gameObject.SetActive(false);
                Status = ResearchStatus.empty;

                PodAnimator.Play("Empty");
            }
        }
    }

    public void OpenDoor(Action<ResearchSlot> callback = null)
    {
        StartCoroutine(EndResearch(callback));
    }
    
    /// <summary>
    /// The loop yields before reading the animator, which gives the animator a frame to enter
    /// "RevealCard". It then waits until the base layer leaves that state, pauses another 0.5 s,
    /// and calls back.
    /// </summary>
    private IEnumerator EndResearch(Action<ResearchSlot> callback = null)
    {
        PodAnimator.Play("RevealCard");

        AnimatorStateInfo _stateInfo;
        do{  
            yield return null;
            _stateInfo = PodAnimator.GetCurrentAnimatorStateInfo(0);
        } while( _stateInfo.IsName("Base.RevealCard") );

        yield return new WaitForSeconds(0.5f);

        if (callback != null)
        {
            callback(this);
        }

    }


    public void CloseDoor(Action<ResearchSlot> callback = null)
    {
        StartCoroutine(StartResearch(callback));
    }

    /// <summary>
    /// The 0.5 s pause comes before the animation here, whereas `EndResearch` pauses after it. The
    /// callback runs only once the base layer has left "StartResearch".
    /// </summary>
    private IEnumerator StartResearch(Action<ResearchSlot> callback = null)
    {
        yield return new WaitForSeconds(0.5f);
        PodAnimator.Play("StartResearch");

        AnimatorStateInfo _stateInfo;
        do
        {
            yield return null;
            _stateInfo = PodAnimator.GetCurrentAnimatorStateInfo(0);
        } while (_stateInfo.IsName("Base.StartResearch"));

        if (callback != null)
        {
            callback(this);
        }

    }

    /// <summary>
    /// Passes the click on to `OnClick` if one is set. Clicks do nothing otherwise.
    /// </summary>
    private void OnClickHandler()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }


}
