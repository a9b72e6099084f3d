/*
 * Runs a cloud-and-overlay screen transition as two coroutines that the caller yields on.
 * TransitionOut covers the screen and fades the overlay up to its authored color. TransitionIn
 * reverses this and then hides both objects.
 */
using System.Collections;
using UnityEngine;

public class ScreenTransition : MonoBehaviour {

	////////////////////////////////////////////////////////////////////////////
	// PUBLIC
	////////////////////////////////////////////////////////////////////////////

	public tk2dTiledSprite Overlay;
	public Animator CloudsAnimator;

	////////////////////////////////////////////////////////////////////////////
	// PRIVATE
	////////////////////////////////////////////////////////////////////////////

	private Color overlayColor;

	////////////////////////////////////////////////////////////////////////////
	// MAIN
	////////////////////////////////////////////////////////////////////////////

	private void Awake () {
		// Awake keeps the color set on the sprite in the scene as the fade-in target, then clears
		// and hides the overlay until a transition starts.
		overlayColor = Overlay.color;
		Overlay.color = Color.clear;
		Overlay.gameObject.SetActive(false);
		CloudsAnimator.Play("OffScreen");
		CloudsAnimator.gameObject.SetActive(false);
	}

	public IEnumerator TransitionOut() {
		Overlay.gameObject.SetActive(true);
		Overlay.color = Color.clear;
		CloudsAnimator.gameObject.SetActive(true);
		CloudsAnimator.Play("In");
		Managers.Audio.PlaySound("UI/sfx_throwdown_cloud-transition_open");
		GoTween fadeIn = new GoTween(Overlay, 0.25f,  new GoTweenConfig()
			.colorProp("color", overlayColor, false)
			.setEaseType(GoEaseType.QuadInOut));
		
		GoTweenFlow fadeInWithDelay = new GoTweenFlow();
		fadeInWithDelay.autoRemoveOnComplete = true;
		// The fade starts 0.1 s into the flow and lasts 0.25 s, so it ends at 0.35 s, inside the
		// 0.6 s wait below.
		fadeInWithDelay.insert(0.1f, fadeIn);
		fadeInWithDelay.play();
		
		yield return new WaitForSeconds (0.6f);
	}
	
	public IEnumerator TransitionIn() {
		// A clear overlay means the screen was not covered, so the close animation, sound and wait
		// are skipped and only the hide runs.
		if(Overlay.color != Color.clear) {
			CloudsAnimator.Play("Out");
			Managers.Audio.PlaySound("UI/sfx_throwdown_cloud-transition_close");
			GoTween fadeOut = new GoTween(Overlay, 0.25f,  new GoTweenConfig()
				.colorProp("color", Color.clear, false)
				.setEaseType(GoEaseType.QuadInOut));

			GoTweenFlow fadeOutWithDelay = new GoTweenFlow();
			fadeOutWithDelay.autoRemoveOnComplete = true;
			// A 0.25 s delay plus a 0.25 s fade ends at 0.5 s, before the 0.6 s wait ends and the
			// objects are deactivated.
			fadeOutWithDelay.insert(0.25f, fadeOut);
			fadeOutWithDelay.play();
			
			yield return new WaitForSeconds (0.6f);	
		}
		Overlay.gameObject.SetActive(false);
		CloudsAnimator.gameObject.SetActive(false);
	}
}
