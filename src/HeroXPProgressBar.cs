/*
 * Shows a commander's level and the XP progress within it. Init must run first: it captures the
 * bar's progress text, then sets MaxLevel, Level and XP in that order, because XP is measured from
 * the current level's base. ValueTo animates through each level-up with a pulse, then animates to
 * the final XP.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class HeroXPProgressBar : MonoBehaviour {
    public tk2dUIProgressBar Progress;
    public TextMeshPro LevelText;

    int _level;

    public int Level {
        get { return _level; }
        set {
            _level = value;
            LevelText.text = Level.ToString();
            if(Level == MaxLevel)
            {
                Progress.Percent = 1;
            }
            else
            {
                // The range is per level: MinValue is the level's base XP and MaxValue is that
                // level's XP span. At MaxLevel the bar is simply filled.
                Progress.MinValue = Managers.Card.CommanderLevelBaseXP(Level);
                Progress.MaxValue = Managers.Card.CommanderLevelMaxXP(Level) - Managers.Card.CommanderLevelBaseXP(Level);
            }
            if (_progressText != null)
            {
                _progressText.text = Progress.Value + "/" + Progress.MaxValue;
            }
        }
    }

    public int XP
    {
        set
        {
            // Stored relative to the level's base. Example: base 500 and XP 650 gives 150.
            Progress.Value = value - Managers.Card.CommanderLevelBaseXP(Level);
            if (_progressText != null)
            {
                _progressText.text = Progress.Value + "/" + Progress.MaxValue;
            }
        }
    }

    public int MaxLevel { get; private set; }

    TextMeshPro _progressText;

    void Awake() {
        
    }

    public void Init(int Level, int XP, int MaxLevel = 0)
    {
        _progressText = Progress.progressText;
        this.MaxLevel = MaxLevel;
        this.Level = Level;
        this.XP = XP;
    }

    public IEnumerator ValueTo(int Level, int XP)
    {
        Progress.progressText = _progressText;

        // Each level-up step fills the bar to the level's full span, or to the raw XP when already
        // at MaxLevel.
        int valueToNum = this.Level == MaxLevel ? XP : (int)Progress.MaxValue;
        // Each pass fills the bar, pulses, raises the level (which resets the range) and empties
        // the bar.
        while (Level > this.Level && this.Level < MaxLevel)
        {
            yield return StartCoroutine(Progress.ValueTo(valueToNum, 1, 0.1f));

            GoTweenChain pulse = new GoTweenChain();
            pulse.append(new GoTween(transform, 0.2f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)));
            pulse.append(new GoTween(transform, 0.2f, new GoTweenConfig().scale(1).setEaseType(GoEaseType.QuadInOut)));
            pulse.play();

            this.Level = Mathf.Min(this.Level + 1, MaxLevel);
            Progress.Percent = 0;
        }
        
        if(Level == MaxLevel)
        {
            // At the max level the range collapses to zero.
            Progress.MaxValue = 0;
            Progress.MinValue = 0;
        }

        yield return StartCoroutine(Progress.ValueTo(XP - Managers.Card.CommanderLevelBaseXP(Level), 1, 0.1f));
        // Detaches the text after animating; ValueTo reattaches the reference that Init captured.
        Progress.progressText = null;
    }
}
