/*
 * Shows a level number and a bar of XP earned within that level. The level is kept only in the
 * text, the bar spans 0 to the level's XP range and hides its text when that range is empty, and
 * XP is stored relative to the level's base XP.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class XPProgressBar : MonoBehaviour
{
	public tk2dUIProgressBar Progress;
	public TextMeshPro LevelText;

	public int Level
	{
		get{ return int.Parse(LevelText.text); }
		set
		{
			LevelText.text = value.ToString();

			Progress.MinValue = 0;
			Progress.MaxValue = Managers.Player.LevelMaxXP(value) - Managers.Player.LevelBaseXP(value);
			Progress.progressText.gameObject.SetActive(Progress.MaxValue > Progress.MinValue);
		}
	}

	public int XP
	{
		set{ Progress.Value = value - Managers.Player.LevelBaseXP(Level); }
	}

	/// <summary>
	/// Per missing level: fill, start an unawaited pulse, advance and reset; then animate to the
	/// target XP.
	/// </summary>
	public IEnumerator ValueTo(int Level, int XP)	// call with yield
	{
		while(Level > this.Level)
		{
			yield return StartCoroutine(Progress.ValueTo(Progress.MaxValue, 1, 0.1f));

			GoTweenChain pulse = new GoTweenChain();
			pulse.append(new GoTween(transform,0.2f,new GoTweenConfig().scale(1.1f, false).setEaseType(GoEaseType.QuadOut)));
			pulse.append(new GoTween(transform,0.2f,new GoTweenConfig().scale(1, false).setEaseType(GoEaseType.QuadInOut)));
			pulse.play();

			++this.Level;
			Progress.Percent = 0;
		}

		yield return StartCoroutine(Progress.ValueTo(XP - Managers.Player.LevelBaseXP(Level), 1, 0.1f));
	}
}
