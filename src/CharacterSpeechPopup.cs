/*
 * Plays a sequence of speech lines one at a time, putting non-enemy speakers on the left side and
 * enemy speakers on the right. Init stores the lines and hides both sides; OnShow starts
 * ShowNextSpeechLine, which slides the current speaker out and the next one in, or just pulses the
 * speaker when it stays the same, then loads the portrait, sizes the bubble and advances
 * currentIndex. Once the last line has been passed, OnAction runs the callback and hides the popup
 * unless DontHideOnAction is set. Touch is off while each transition animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;
using GoEase;

public class CharacterSpeechPopup : Popup
{
    /// <summary>
    /// Local x where speakers start and end off screen: +7 for enemies on the right, -7 for others
    /// on the left.
    /// </summary>
    const float OFFSCREEN_POS_X = 7f;
    
    public tk2dSprite LeftCharacter;
    public tk2dSlicedSprite LeftSpeechBubble;
    public TMPro.TextMeshPro LeftSpeechText;
    public tk2dSprite RightCharacter;
    public tk2dSlicedSprite RightSpeechBubble;
    public TMPro.TextMeshPro RightSpeechText;
    public tk2dCameraAnchor leftAnchor;
    public tk2dCameraAnchor rightAnchor;
    public tk2dCameraAnchor upperRightAnchor;

    List<SpeechLine> speechLines;
    /// <summary>
    /// Starts at -1 before any line is shown; after each step it indexes the line now on screen.
    /// </summary>
    int currentIndex;
    ServiceAchievementData questData;

    Action _OnAction;
    /// <summary>
    /// Defaults to true in Init, so the popup stays open after OnAction unless the caller passes
    /// false.
    /// </summary>
    bool DontHideOnAction;
    bool touchEnabled;

    new public CharacterSpeechPopup Init ( List<SpeechLine> lines, bool DontHideOnAction = true)
    {
        base.Init();

        PopAnimation = TPopAnimation.None;

        speechLines = lines;
        currentIndex = -1;

        this.DontHideOnAction = DontHideOnAction;

        LeftCharacter.gameObject.SetActive(false);
        LeftSpeechBubble.gameObject.SetActive(false);
        RightCharacter.gameObject.SetActive(false);
        RightSpeechBubble.gameObject.SetActive(false);

        // All three anchors are tied to the popup manager's V2Camera, so their positions are
        // resolved against that camera.
        leftAnchor.AnchorCamera = Managers.Popup.V2Camera;
        rightAnchor.AnchorCamera = Managers.Popup.V2Camera;
        upperRightAnchor.AnchorCamera = Managers.Popup.V2Camera;

        questData = null;
        return this;
    }
    
    public override void OnShow()
    {
        base.OnShow();

        StartCoroutine(ShowNextSpeechLine());
    }

    public void SetQuestData(ServiceAchievementData questData)
    {
        this.questData = questData;
    }

    private void FormatCharacterAndSpeech(tk2dSprite character, tk2dSlicedSprite bubble, TMPro.TextMeshPro text, SpeechLine speech)
    {
        // For Picture "hero" this gives "hero_dialog" and "hero_dialog_flipped".
        string portraitImageName = speech.Picture + "_dialog";
        string flippedPortraitImageName = portraitImageName + "_flipped";
        if (speech.IsEnemy)
        {
            // Enemy sprite names are passed in the order flipped, plain, placeholder.
            List<string> names = new List<string>();
            names.Add(flippedPortraitImageName);
            names.Add(portraitImageName);
            names.Add("placeholder_dialog");
            ScreenUtil.SetSprite(character, names, speech.BundleID, "LeadersBosses", (x) =>
            {
                // Any loaded sprite other than the pre-flipped one is mirrored in code so it
                // matches the pre-flipped variant, which is drawn as is.
                if (character.GetCurrentSpriteDef().name != flippedPortraitImageName)
                {
                    character.FlipX = true;
                }
                else
                {
                    character.FlipX = false;
                }
                // Bubble layout runs inside the load callback because it reads the character's
                // bounds, which depend on the sprite that was set.
                PositionAndResizeBubble(character, bubble, text, speech);
            });
        }
        else
        {
            ScreenUtil.SetSprite(character, portraitImageName, speech.BundleID, "LeadersBosses", (x) =>
            {
                character.FlipX = false;
                PositionAndResizeBubble(character, bubble, text, speech);
            });
        }
    }

    /// <summary>
    /// Places the bubble beside the character, 0.1 past its outer edge toward the screen center,
    /// flips it for enemies and widens the margin on the tail side, then grows the bubble to fit
    /// the text.
    /// </summary>
    void PositionAndResizeBubble(tk2dSprite character, tk2dSlicedSprite bubble, TMPro.TextMeshPro text, SpeechLine speech)
    {
        float posX, posY;
        if (speech.IsEnemy)
        {
            text.textContainer.margins = new Vector4(0.2f, 0.2f, 0.6f, 0.2f);
            bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
            bubble.FlipX = true;
            posX = character.GetBounds().center.x - character.GetBounds().extents.x - 0.1f;
            // The bubble's bottom sits half an extent above the character's center, less 1.1: with
            // center y 0 and extents y 2 this gives 0 + 1 - 1.1 = -0.1.
            posY = character.GetBounds().center.y + character.GetBounds().extents.y * 0.5f - 1.1f;
            bubble.transform.localPosition = new Vector3(posX, posY, 0f);
            text.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomRight;
            // The mesh is rebuilt so lineCount and lineInfo reflect the new margins and anchor
            // before the lines are measured.
            text.ForceMeshUpdate();
        }
        else
        {
            text.textContainer.margins = new Vector4(0.6f, 0.2f, 0.2f, 0.2f);
            bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
            bubble.FlipX = false;
            posX = character.GetBounds().center.x + character.GetBounds().extents.x + 0.1f;
            posY = character.GetBounds().center.y + character.GetBounds().extents.y * 0.5f - 1.1f;
            bubble.transform.localPosition = new Vector3(posX, posY, 0f);
            text.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomLeft;
            text.ForceMeshUpdate();
        }
        // TMPro margins are left, top, right, bottom, so this starts from top plus bottom (0.2 +
        // 0.2 = 0.4) and adds each line's height: two 0.5 lines give 1.4.
        float height = text.textContainer.margins.y + text.textContainer.margins.w;
        for (int i = 0; i < text.textInfo.lineCount; i++)
        {
            height += (text.textInfo.lineInfo[i].lineExtents.max.y - text.textInfo.lineInfo[i].lineExtents.min.y);
        }
        // The container height is clamped to at least 1.6, while the bubble uses the unclamped
        // height times 100 with a floor of 160; for 1.4 both floors apply, giving 1.6 and 160.
        text.textContainer.height = Mathf.Max(1.6f, height);
        text.ForceMeshUpdate();
        bubble.dimensions = new Vector2(bubble.dimensions.x, Mathf.Max(160f, height * 100f));
        float localPosY = bubble.transform.localPosition.y;
        // A negative y, such as -0.1 from the example above, is shifted back to exactly 0.
        if (localPosY < 0f)
        {
            //offset up if too low on screen
            bubble.transform.localPosition -= new Vector3(0f, localPosY, 0f);
        }
    }

    public IEnumerator ShowNextSpeechLine()
    {
        SpeechLine currentLine = (currentIndex >= 0 && currentIndex < speechLines.Count) ? speechLines[currentIndex] : null;
        SpeechLine nextLine = (currentIndex + 1 < speechLines.Count) ? speechLines[currentIndex + 1] : null;
        // Both lines are null once the index has moved past the end, so further calls return at
        // once without touching anything.
        if (currentLine == null && nextLine == null) yield break;

        IsTouchEnabled = false;

        tk2dSprite CurrentCharacter = (currentLine == null) ? null : currentLine.IsEnemy ? RightCharacter : LeftCharacter;
        tk2dSprite NextCharacter = (nextLine == null) ? null : nextLine.IsEnemy ? RightCharacter : LeftCharacter;
        tk2dSlicedSprite CurrentSpeechBubble = (currentLine == null) ? null : currentLine.IsEnemy ? RightSpeechBubble : LeftSpeechBubble;
        tk2dSlicedSprite NextSpeechBubble = (nextLine == null) ? null : nextLine.IsEnemy ? RightSpeechBubble : LeftSpeechBubble;
        TMPro.TextMeshPro CurrentSpeechText = (currentLine == null) ? null : currentLine.IsEnemy ? RightSpeechText : LeftSpeechText;
        TMPro.TextMeshPro NextSpeechText = (nextLine == null) ? null : nextLine.IsEnemy ? RightSpeechText : LeftSpeechText;

        //animate speaker out
        if (currentLine != null)
        {
            // The speaker leaves only at the end of the lines or when the next line's picture or
            // side differs; the same speaker stays on screen.
            if (nextLine == null || currentLine.Picture != nextLine.Picture || currentLine.IsEnemy != nextLine.IsEnemy)
            {
                float speakerOffscreenPosX = currentLine.IsEnemy ? OFFSCREEN_POS_X : -OFFSCREEN_POS_X;
                float speakerOvershootPosX = currentLine.IsEnemy ? -0.75f : 0.75f;

                new GoTweenChain().append(new GoTween(CurrentCharacter.transform, 0.1f, new GoTweenConfig()
                                                      .localPosition(new Vector3(speakerOvershootPosX, 0f, 0f), true)
                                                      .setEaseType(GoEaseType.QuadOut)))
                                  .append(new GoTween(CurrentCharacter.transform, 0.3f, new GoTweenConfig()
                                                      .localPosition(new Vector3(speakerOffscreenPosX, CurrentCharacter.transform.localPosition.y, CurrentCharacter.transform.localPosition.z))
                                                      .setEaseType(GoEaseType.QuadIn)))
                                      .play();

                // Waits only 0.2 of the 0.4 second exit, so the next speaker starts entering while
                // the old one is still leaving.
                yield return new WaitForSeconds(0.2f);
            }
        }

        if (nextLine != null)
        {
            NextSpeechBubble.gameObject.SetActive(true);
            NextSpeechText.text = nextLine.Text;
            FormatCharacterAndSpeech(NextCharacter, NextSpeechBubble, NextSpeechText, nextLine);

            //animate speaker in
            if (currentLine == null || currentLine.Picture != nextLine.Picture || currentLine.IsEnemy != nextLine.IsEnemy)
            {
                Managers.Audio.PlaySound(Managers.Audio.RandomizeClip("Tutorial/lanvimex_tutorial_character_slide_in", 3));
                NextCharacter.gameObject.SetActive(true);
                string portraitImageName = nextLine.Picture.Substring(0, 1).ToLower() + nextLine.Picture.Substring(1) + "_dialog";
                // The target is one unit past the sprite's half width toward the screen center,
                // and the overshoot is 0.75 further: a left speaker with extents x 2 goes from -7
                // to 3.75, then settles at 3.
                float speakerTargetPosX = nextLine.IsEnemy ? -NextCharacter.GetBounds().extents.x - 1f : NextCharacter.GetBounds().extents.x + 1f;
                float speakerOvershootPosX = nextLine.IsEnemy ? speakerTargetPosX - 0.75f : speakerTargetPosX + 0.75f;
                float speakerInitialPosX = nextLine.IsEnemy ? OFFSCREEN_POS_X : -OFFSCREEN_POS_X;

                NextCharacter.transform.localPosition = new Vector3(speakerInitialPosX, NextCharacter.transform.localPosition.y, NextCharacter.transform.localPosition.z);
                new GoTweenChain().append(new GoTween(NextCharacter.transform, 0.3f, new GoTweenConfig()
                                                      .localPosition(new Vector3(speakerOvershootPosX, NextCharacter.transform.localPosition.y, NextCharacter.transform.localPosition.z))
                                                      .setEaseType(GoEaseType.QuadIn)))
                                  .append(new GoTween(NextCharacter.transform, 0.1f, new GoTweenConfig()
                                                      .localPosition(new Vector3(speakerTargetPosX, NextCharacter.transform.localPosition.y, NextCharacter.transform.localPosition.z))
                                                      .setEaseType(GoEaseType.QuadOut)))
                                      .play();

                // Matches the 0.3 + 0.1 second entry tween, so touch is turned back on only after
                // the speaker settles.
                yield return new WaitForSeconds(0.4f);

                // The old bubble is hidden only when the speaker changed sides; on the same side
                // the bubble object is reused.
                if (CurrentSpeechBubble != null && CurrentSpeechBubble != NextSpeechBubble)
                {
                    CurrentSpeechBubble.gameObject.SetActive(false);
                }
            }
            else
            {
                // The same speaker gets a short scale pulse, up to 1.15 and back to 1 over 0.25
                // seconds, matching the wait below.
                new GoTweenChain().append(new GoTween(NextCharacter.transform, 0.1f, new GoTweenConfig()
                    .scale(1.15f)
                    .setEaseType(GoEaseType.QuadIn)))
                    .append(new GoTween(NextCharacter.transform, 0.15f, new GoTweenConfig()
                        .scale(1f)
                        .setEaseType(GoEaseType.QuadOut)))
                        .play();

                yield return new WaitForSeconds(0.25f);
            }
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
            // Past the last line, the sequence ends through OnAction after a short pause.
            OnAction();
        }

        // The index is advanced even after the final OnAction, which makes the next call hit the
        // early exit.
        currentIndex++;
        IsTouchEnabled = true;
    }

    public void SkipAll()
    {
        // Ends the sequence at once through the same path as reaching the last line.
        OnAction();
    }

    public void setOnAction(Action callback)
    {
        _OnAction = callback;
    }

    public void OnAction()
    {
        if (_OnAction != null)
        {
            _OnAction();
        }
        // The callback runs before any hide, so it sees the popup still open.
        if (!DontHideOnAction)
        {
            Hide();
        }
    }
}
