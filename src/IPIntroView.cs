/*
 * Shows a logo-and-island card with a pop-in scale animation and a sound, then shrinks it away and
 * reports "IPIntroShown" to the tutorial manager. Awake hides it at half scale. SetIP picks both
 * sprites by name, Show plays the pop, and Show schedules Close through Invoke.
 */
using UnityEngine;
using LanviMex.Utils;


public class IPIntroView : MonoBehaviour
{
	public tk2dSprite Logo;
	public tk2dSprite Island;

	void Awake()
	{
		this.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.gameObject.SetActive (false);
	}

	public void SetIP(string IP)
	{
		// For an IP of "abc" the sprites are "title_abc_lg" and "family_abc".
		this.Logo.SetSprite ("title_" + IP + "_lg");
		this.Island.SetSprite ("family_" + IP);
	}

	public void Show(float duration = 3.0f)
	{
		// Resetting to half scale makes every pop grow from the same size: 0.5 to 1.1, then
		// settles at 1.0.
		this.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.gameObject.SetActive (true);
		ScreenUtil.SetSortingLayer (this.gameObject, "TutorialMessage", true);

		GoTweenChain seq = new GoTweenChain ();
		Managers.Audio.PlaySound("Tutorial/lanvimex_reveal_enemy_appear", false);

		seq.autoRemoveOnComplete = true;
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().scale (new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType (GoEaseType.QuadIn)) );
		seq.append ( new GoTween (this.transform, 0.075f, new GoTweenConfig ().scale (new Vector3(1.0f, 1.0f, 1.0f), false).setEaseType (GoEaseType.QuadOut)) );
		seq.play ();

		// Close runs after duration seconds (3 by default).
		this.Invoke("Close", duration);
	}

	public void Close()
	{
		GoTweenChain seq = new GoTweenChain ();
		seq.autoRemoveOnComplete = true;

		// The tutorial event fires only after the shrink to half scale finishes.
		seq.setOnCompleteHandler ((AbstractGoTween a) => {
			Managers.Tutorial.EventTriggered("IPIntroShown");
			this.gameObject.SetActive (false);
		});

		seq.append ( new GoTween (this.transform, 0.075f, new GoTweenConfig ().scale (new Vector3 (1.1f, 1.1f, 1.1f), false).setEaseType (GoEaseType.QuadOut)) );
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().scale (new Vector3(0.5f, 0.5f, 0.5f), false).setEaseType (GoEaseType.QuadIn)) );
		seq.play ();
	}

}
