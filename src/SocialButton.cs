/*
 * Shows a signed-in or signed-out icon for the platform social service, as either an achievements
 * or a leaderboard button, and on tap opens the matching UI or starts sign-in. Each refresh, on
 * start, on enable and about once a second, also records the sign-in state under the "GPGStartup"
 * PlayerPrefs key: 1 signed out, 2 signed in.
 */
using UnityEngine;

public class SocialButton : MonoBehaviour
{
	public bool isLeaderboardButton = false;
	[SerializeField] tk2dSprite sprite = null;

	float timer = 0;

	void Start()
	{
		refreshDisplay();
	}

	void OnEnable()
	{
		refreshDisplay();
	}

	void Update()
	{
		// timer starts at 0, so the first Update refreshes at once.
		timer -= Time.deltaTime;
		if(timer < 0)
		{
			timer = 1;
			refreshDisplay();
		}
	}

	bool isLoggedIn()
	{
		return Social.localUser != null && Social.localUser.authenticated;
	}

	public void refreshDisplay()
	{
		AutoLoginCheck(Social.localUser.authenticated);
		if(isLoggedIn())
		{
			if(isLeaderboardButton)
				sprite.SetSprite("googleplay_leaderboards_on");
			else
				sprite.SetSprite("googleplay_on");
		}
		else
		{
			if(isLeaderboardButton)
				sprite.SetSprite("googleplay_leaderboards_off");
			else
				sprite.SetSprite("googleplay_off");
		}

		var setActive = true;

		if(isLeaderboardButton){
			setActive = Managers.Player.ConfigData.GoogleLeaderboardEnabled;
		}

		// Unity sends no Update to an inactive object, so a hidden leaderboard button reappears
		// only when something else enables it.
		gameObject.SetActive(setActive);
	}

	public void onTap()
	{
		if(isLoggedIn())
		{
			Debug.Log("GPG OnTap ID=" + Social.localUser.id);
			if(isLeaderboardButton)
				Social.ShowLeaderboardUI();
			else
				Social.ShowAchievementsUI();
		}
		else
		{
			Social.localUser.Authenticate(OnAuthCB);
		}
	}

	void OnAuthCB(bool result){

		Debug.Log("GPG Got Login Response: " + result + " - ID " + Social.localUser.id);

		if(result){

			PlayerPrefs.SetInt("GPGStartup", 2);
		}
	}

	private int _currPPGPGStartup = -1;
	public void AutoLoginCheck(bool isAuthenticated){

		// -1 marks the stored value as not yet read; after one read the key is written only when
		// the state changes.
		if(_currPPGPGStartup < 0){

			_currPPGPGStartup = PlayerPrefs.GetInt("GPGStartup", 0);
			Debug.Log("Request PP -- GPGStartup = " + _currPPGPGStartup);
		}

		if(!isAuthenticated && _currPPGPGStartup != 1){

			_currPPGPGStartup = 1;
			PlayerPrefs.SetInt("GPGStartup", 1);
			Debug.Log("GPGStartup = 1");
		}
		else if(isAuthenticated && _currPPGPGStartup != 2){

			_currPPGPGStartup = 2;
			PlayerPrefs.SetInt("GPGStartup", 2);
			Debug.Log("GPGStartup = 2");
		}
	}
}
