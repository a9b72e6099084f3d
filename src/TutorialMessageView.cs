/*
 * Shows one tutorial message at a time as a speaker sprite and a speech bubble, moving the Island
 * transform, which is docked to the lower-left or lower-right camera anchor. Start binds both
 * anchors to the first camera carrying a tk2dCamera and resets the state. ShowMessage picks the
 * sprite, lays out the text and sizes the bubble around it, then plays an entrance tween chain
 * that invokes the callback at its end. HideMessage, run as a coroutine, plays the exit and then
 * clears Message and IsVisible.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class TutorialMessageView : MonoBehaviour
{
	public TutorialMessage Message { get; private set; }

	public bool IsVisible { get; private set; }

	private const float OFFSCREEN_POS_X = 7f;

	public Transform Island;
	public TMPro.TextMeshPro Text;
	public tk2dSlicedSprite Bubble;
	public tk2dSprite Speaker;
	public tk2dCameraAnchor LowerLeftCameraAnchor;
	public tk2dCameraAnchor LowerRightCameraAnchor;

	private bool isTransitioningOut = false;

	void Start()
	{
		// Set up tk2d cameras
		Camera firstTk2dCam = null;
		// Only the first matching camera is used; with none, the anchors keep their current
		// camera.
		foreach (var cam in Camera.allCameras)
		{
			if (cam.GetComponent<tk2dCamera>() != null)
			{
				firstTk2dCam = cam;
				break;
			}
		}
		if (firstTk2dCam != null)
		{
			LowerLeftCameraAnchor.AnchorCamera = firstTk2dCam;
			LowerLeftCameraAnchor.ForceUpdateTransform();
			LowerRightCameraAnchor.AnchorCamera = firstTk2dCam;
			LowerRightCameraAnchor.ForceUpdateTransform();
		}

		Message = null;
		IsVisible = false;
		isTransitioningOut = false;
	}

	public void ShowMessage(TutorialMessage message, System.Action callback = null)
	{
		ScreenUtil.SetSortingLayer(this.gameObject, "TutorialMessage", true);

		this.Message = message;
		this.IsVisible = true;

		// Character must be non-empty or Substring throws. Its first letter is lowercased, so
		// "Guide" gives "guide_dialog" and "guide_dialog_flipped".
		var spriteName = this.Message.Character.Substring(0, 1).ToLower() + this.Message.Character.Substring(1) + "_dialog";
		var spriteNameFlip = spriteName + "_flipped";

		if (this.Message.Position == "right") {
			List<string> allSpriteNames = new List<string>();
			allSpriteNames.Add(spriteNameFlip);
			allSpriteNames.Add(spriteName);
			allSpriteNames.Add("placeholder_dialog");
			if (this.Message.BundleID > 0) {
				ScreenUtil.SetSprite(Speaker, allSpriteNames, this.Message.BundleID, "LeadersBosses");
			} else {
				ScreenUtil.SetSprite(Speaker, allSpriteNames);
			}
			// If anything other than the pre-flipped sprite was set, it is mirrored with FlipX
			// instead.
			if (Speaker.GetCurrentSpriteDef().name != spriteNameFlip) {
				Speaker.FlipX = true;
			} else {
				Speaker.FlipX = false;
			}
		} else {
			List<string> allSpriteNames = new List<string>();
			allSpriteNames.Add(spriteName);
			allSpriteNames.Add("placeholder_dialog");
			if (this.Message.BundleID > 0) {
				ScreenUtil.SetSprite(Speaker, allSpriteNames, this.Message.BundleID, "LeadersBosses");
			} else {
				ScreenUtil.SetSprite(Speaker, allSpriteNames);
			}

			Speaker.FlipX = false;
		}

		Text.text = Managers.Tutorial.FormattedMessage(this.Message.Text);

		float speakerOnscreenPosX = 0;
		float speakerOffscreenPosX = 0;
		float speakerOvershootPosX = 0;
		float offsetY = message.OffsetY;
		
		// Set the bubble size to the size of the text, and calculate its X position
		float nudgeX, bubblePosY;
		switch (this.Message.Position) {
		case "right":
			// Margins are left, top, right, bottom; the wide 0.6 margin goes on the right here and
			// on the left in the default case.
			Text.textContainer.margins = new Vector4(0.2f, 0.2f, 0.6f, 0.2f);
			Island.transform.SetParent(LowerRightCameraAnchor.transform);
			// X is relative to the lower-right anchor: with extents.x 1.5, onscreen X is -2.5, the
			// bounce point is -3.25, and an offscreen entrance starts at 7.
			speakerOnscreenPosX = -Speaker.GetBounds().extents.x - 1;
			speakerOffscreenPosX = speakerOnscreenPosX - 0.75f;
			speakerOvershootPosX = this.Message.TransitionIn == "enterFromOffscreen" ? 7f : speakerOnscreenPosX;
			Island.transform.localPosition = new Vector3(speakerOvershootPosX, offsetY, 0);

			Bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
			Bubble.FlipX = true;
			// The bubble sits 0.1 past the speaker's left edge.
			nudgeX = Speaker.GetBounds().center.x - Speaker.GetBounds().extents.x - 0.1f;
			bubblePosY = Speaker.GetBounds().center.y + Speaker.GetBounds().extents.y * 0.5f - 1.1f;
			bubblePosY += this.Message.SpeechBubbleOffsetY;
			Bubble.transform.localPosition = new Vector3(nudgeX, bubblePosY, 0);

			Text.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomRight;
			// Rebuilding the mesh here makes textInfo reflect the new text and margins before the
			// lines are measured below.
			Text.ForceMeshUpdate();
			break;
		default:
			Text.textContainer.margins = new Vector4(0.6f, 0.2f, 0.2f, 0.2f);
			Island.transform.SetParent(LowerLeftCameraAnchor.transform);
			speakerOnscreenPosX = Speaker.GetBounds().extents.x + 1;
			speakerOffscreenPosX = speakerOnscreenPosX + 0.75f;
			speakerOvershootPosX = this.Message.TransitionIn == "enterFromOffscreen" ? -7f : speakerOnscreenPosX;
			Island.transform.localPosition = new Vector3(speakerOvershootPosX, offsetY, 0);

			Bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
			Bubble.FlipX = false;
			nudgeX = Speaker.GetBounds().center.x + Speaker.GetBounds().extents.x + 0.1f;
			bubblePosY = Speaker.GetBounds().center.y + Speaker.GetBounds().extents.y * 0.5f - 1.1f;
			bubblePosY += this.Message.SpeechBubbleOffsetY;
			Bubble.transform.localPosition = new Vector3(nudgeX, bubblePosY, 0);

			Text.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomLeft;
			Text.ForceMeshUpdate();
			break;
		}
		// Height is the top plus bottom margin plus each line's extent. For example, three
		// 0.5-high lines give 0.4 + 1.5 = 1.9, so the container is 1.9 high (never under 1.6) and
		// the bubble 190 (never under 160).
		float bubbleHeight = Text.textContainer.margins.y + Text.textContainer.margins.w;
		for (int i = 0; i < Text.textInfo.lineCount; i++)
		{
			bubbleHeight += Text.textInfo.lineInfo[i].lineExtents.max.y - Text.textInfo.lineInfo[i].lineExtents.min.y;
		}
		Text.textContainer.height = Mathf.Max(1.6f, bubbleHeight);
		// Rebuild again so the text lays out in the new container height.
		Text.ForceMeshUpdate();

		Bubble.dimensions = new Vector2(Bubble.dimensions.x, Mathf.Max(160f, bubbleHeight * 100f));
		float posTweakForTooltalText = Bubble.transform.localPosition.y;
		if (posTweakForTooltalText < 0f)
		{
			// For tall text, need to tweak upward to be off the bottom of the screen a bit
			Bubble.transform.localPosition -= new Vector3(0f, posTweakForTooltalText, 0f);
		}

		// Initiate the animations
		GoTweenChain transitionInAnim = new GoTweenChain();
		transitionInAnim.autoRemoveOnComplete = true;
		transitionInAnim.setOnCompleteHandler( (a) => {
			if (callback != null) {
				callback();
			}
		});
		// The delay goes first in the chain, and the slide sound below is delayed by the same
		// amount so both start together.
		if (Message.Delay > 0f) {
			transitionInAnim.appendDelay(Message.Delay);
		}

		switch (Message.TransitionIn) {
		case "enterFromOffscreen":
			if (Message.Delay > 0f) {
				StartCoroutine(Managers.Audio.PlaySoundWithDelay(Managers.Audio.RandomizeClip("Tutorial/lanvimex_tutorial_character_slide_in", 3), false, Message.Delay));
			} else {
				// Animate in by bouncing
				Managers.Audio.PlaySound(Managers.Audio.RandomizeClip("Tutorial/lanvimex_tutorial_character_slide_in", 3));
			}
			// Y and Z are read while the tweens are built, after Island was placed at its start
			// point, so only X moves: start → bounce point in 0.3 s → onscreen in 0.1 s.
			transitionInAnim.append(new GoTween(Island.transform, 0.3f, new GoTweenConfig().localPosition( new Vector3(speakerOffscreenPosX, Island.transform.localPosition.y, Island.transform.localPosition.z), false ).setEaseType(GoEaseType.QuadIn) ) );
			transitionInAnim.append(new GoTween(Island.transform, 0.1f, new GoTweenConfig().localPosition( new Vector3(speakerOnscreenPosX, Island.transform.localPosition.y, Island.transform.localPosition.z), false ).setEaseType(GoEaseType.QuadOut) ) );
			break;
		default:
			// Animate in by growing
			transitionInAnim.append(new GoTween(Speaker.transform, 0.1f, new GoTweenConfig().scale( 1.15f, false ).setEaseType(GoEaseType.QuadIn) ) );
			transitionInAnim.append(new GoTween(Speaker.transform, 0.15f, new GoTweenConfig().scale( 1f, false ).setEaseType(GoEaseType.QuadOut) ) );
			break;
		}

		transitionInAnim.play();
	}

	public IEnumerator HideMessage(System.Action callback = null)
	{
		// A call made while an exit is running returns at once, and its callback is never invoked.
		if (isTransitioningOut) {
			yield break;
		}
		isTransitioningOut = true;
		
		// Message must have been set by ShowMessage; if it is null, reading Position throws.
		float speakerOffscreenPosX = this.Message.Position == "right" ? 7f : -7f;
		float speakerOvershootPosX = this.Message.Position == "right" ? -0.75f : 0.75f;
		switch (this.Message.TransitionOut)
		{
		case "moveOffscreen":
			GoTweenChain transitionOutAnim = new GoTweenChain();
			transitionOutAnim.autoRemoveOnComplete = true;
			transitionOutAnim.setOnCompleteHandler( (a) => {
				if (callback != null) {
					callback();
				}
			});
			// The first tween is relative (true): on the right it moves 0.75 left, then the second
			// goes to X 7 in 0.3 s. The left side mirrors this.
			transitionOutAnim.append(new GoTween(Island, 0.1f, new GoTweenConfig().localPosition(new Vector3(speakerOvershootPosX, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
			transitionOutAnim.append(new GoTween(Island, 0.3f, new GoTweenConfig().localPosition(new Vector3(speakerOffscreenPosX, Island.transform.localPosition.y, Island.transform.localPosition.z), false).setEaseType(GoEaseType.QuadIn)));
			transitionOutAnim.play();
			yield return new WaitForSeconds(0.4f); // wait the duration of the transition animation
			break;
		case "hide":
			// Jumps straight off screen with Y reset to 0 and no animation.
			Island.transform.localPosition = new Vector3(speakerOffscreenPosX, 0, 0);
			if (callback != null) {
				callback();
			}
			break;
		// Any other value leaves Island where it is and only runs the callback.
		default:
			if (callback != null) {
				callback();
			}
			break;
		}
		// These are cleared after the exit wait, so IsVisible stays true while the slide-out
		// plays.
		Message = null;
		IsVisible = false;

		isTransitioningOut = false;
		yield return null;
	}
}
