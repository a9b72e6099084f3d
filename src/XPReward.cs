/*
 * Shows the XP gained and animates the bar from an estimated earlier state to the user's current
 * level and XP.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class XPReward : MonoBehaviour
{
	public TextMeshPro Text;
	public XPProgressBar Progress;

	private int _xp;
	private int _oldLevel;
	private int _oldXP;
	private int _newLevel;
	private int _newXP;

	private ServiceUserData _userData;

	public void init(int XP, ServiceUserData userData)
	{
		_xp = XP;
		_userData = userData;
		_newLevel = userData.Level;
		_newXP = userData.XP;
		
		// Example: XP 500, base 400, gain 150; 150 exceeds the 100 earned in-level, so one
		// level-up is assumed and old XP is 350.
		_oldLevel = XP > userData.XP - userData.BaseXP ? Mathf.Max(1,_newLevel-1) : _newLevel;
		_oldXP = Mathf.Max(0, userData.XP - _xp);

		Text.text = "+" + XP;
		
		Progress.Level =  _oldLevel;
		Progress.XP = _oldXP;
	}

	public IEnumerator AnimateRoutine()
	{
		yield return StartCoroutine(Progress.ValueTo(_newLevel, _newXP));
	}
}
