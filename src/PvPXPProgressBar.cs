/*
 * Shows a PvP rank and the points earned within it. Setting Level looks up that rank's data, gives
 * the bar the rank's point range and switches between regular and platinum visuals. Level reads
 * back by parsing the label text, so the label holds the rank. Setting XP fills whichever bar the
 * current rank uses, which is why Init sets Level before XP. ValueTo animates across rank changes
 * by filling or emptying the bar one rank at a time, with a pulse between ranks, before settling
 * on the target points.
 */
using UnityEngine;
using System.Collections;

public class PvPXPProgressBar : MonoBehaviour {
    public tk2dUIProgressBar Progress;
    public tk2dUIProgressBar PlatinumProgress;
    public tk2dSlicedSprite FrontPlate;
    public tk2dSprite EndPlate;
    public tk2dSprite TrophyIcon;
    public tk2dSprite PlatinumTrophyIcon;
    public TMPro.TextMeshPro LevelText;

    public int Level
    {
        // The label must hold an integer, as the setter writes; any other text makes int.Parse
        // throw.
        get { return int.Parse(LevelText.text); }
        set {
            ServicePVPLevelData tierData = Managers.Arena.GetRankData(value);
            // The label is written before anything else, so later reads of Level, such as in the
            // XP setter, see the new rank.
            LevelText.text = "" + value;
            
            Progress.MinValue = tierData.BasePoints;
            Progress.MaxValue = tierData.MaxPoints;
            Progress.progressTextFormat = "{0}/{1}";

            // Every optional part is first reset to the regular-rank state, so moving from a
            // platinum rank back to a normal one restores the plate, icon and bar.
            if(PlatinumProgress != null){
                PlatinumProgress.gameObject.SetActive(false);
            }

            if(PlatinumTrophyIcon != null){
                PlatinumTrophyIcon.gameObject.SetActive(false);
            }

            LevelText.gameObject.SetActive(true);
            Progress.gameObject.SetActive(true);

            if (FrontPlate != null) {
                FrontPlate.gameObject.SetActive(true);
            }

            if (EndPlate != null) {
                EndPlate.gameObject.SetActive(true);
            }

            if (TrophyIcon != null) {
                TrophyIcon.gameObject.SetActive(true);
            }

            if (tierData.IsPlatinum) {
				LevelText.gameObject.SetActive(false);
                if (FrontPlate != null) 
					FrontPlate.gameObject.SetActive(false);
				if (EndPlate != null)
					EndPlate.gameObject.SetActive(false);
                // With a separate platinum bar, that bar replaces the regular one. Without it, the
                // regular bar shows only the value and its max is set to 0.
                if(PlatinumProgress != null)
                {
                    PlatinumProgress.gameObject.SetActive(true);
                    Progress.gameObject.SetActive(false);
                }else{
                    Progress.progressTextFormat = "{0}";
                    Progress.MaxValue = 0.0f;
                }

                if(PlatinumTrophyIcon != null){
                    PlatinumTrophyIcon.gameObject.SetActive(true);
                    TrophyIcon.gameObject.SetActive(false);
                }
			}
            else
            {
                // hack, since PvP bar didn't show any text
                Progress.progressText.gameObject.SetActive( Progress.MaxValue > Progress.MinValue );
            }

            if (FrontPlate != null)
            {
                FrontPlate.SetSprite("icon_tierPlate_" + tierData.Image);
            }

            if (EndPlate != null)
            {
                EndPlate.SetSprite("icon_tierPlateEnd_" + tierData.Image);
            }

            if (TrophyIcon != null)
            {
                if (tierData.IsPlatinum)
                {
                    TrophyIcon.SetSprite("icon_crown_97");
                }
                else
                {
                    TrophyIcon.SetSprite("icon_tier_" + tierData.Image);
                }
            }
        }
    }

    public int XP
    {
        set {
            ServicePVPLevelData tierData = Managers.Arena.GetRankData(Level);


            
            // The platinum bar is used only when the rank is platinum and that bar is assigned.
            // Either bar receives the points minus the rank's BasePoints.
            if (tierData.IsPlatinum && PlatinumProgress != null) {
                PlatinumProgress.Value = value - tierData.BasePoints;
            } else {
                Progress.Value = value - tierData.BasePoints;
            }
        }
    }

    public void Init(int Level, int XP) {
        this.Level = Level;
        this.XP = XP;
    }

    public IEnumerator ValueTo(int Level, int XP) {
        // Each pass fills the bar to max when climbing or drains it to min when dropping, pulses
        // the scale, and steps Level by one. Going from rank 3 to rank 5 takes two passes.
        while (Level != this.Level) {
            yield return StartCoroutine(Progress.ValueTo(Level > this.Level ? Progress.MaxValue : Progress.MinValue));
            GoTweenChain pulse = new GoTweenChain();
            pulse.append(new GoTween(this.transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadIn)));
            pulse.append(new GoTween(this.transform, 0.1f, new GoTweenConfig().scale(1.0f).setEaseType(GoEaseType.QuadOut)));
            pulse.play();
            // The direction is read before Level changes, because the step below moves this.Level
            // toward the target.
            bool up = Level > this.Level;
            this.Level += up ? 1 : -1;
            // Percent is set after Level, since the Level setter replaces the range; it puts the
            // bar at the start of the new rank when climbing and at the end when dropping.
            Progress.Percent = up ? 0.0f : 1.0f;
        }

        ServicePVPLevelData tierData = Managers.Arena.GetRankData(Level);

        // A platinum target restarts its bar from 0 before animating to the points.
        if (tierData.IsPlatinum && PlatinumProgress != null) {
            PlatinumProgress.Value = 0.0f;
            yield return StartCoroutine(PlatinumProgress.ValueTo(XP));
        } else {
            yield return StartCoroutine(Progress.ValueTo(XP));
        }
    }
}
