/*
 * Compact leader card that shows only the HUD portrait and an optional name. Instantiate clones
 * the Resources prefab and calls Init, and OnClick runs the action given to SetOnClick.
 */
using System;
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LeaderCardSmall : MonoBehaviour
{
	public tk2dSprite Portrait;
	public TextMeshPro NameText;

	public Card model { get; private set; }
	public int level { get; private set; }
	public CardLevelStats stats { get; private set; }
	public ServiceCommanderUnlockData unlockData { get; private set; }
	#region Interaction
	private Action _OnClick;
	#endregion

	public static LeaderCardSmall Instantiate(Card c, int l = 1)
	{
		GameObject go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/LeaderCardSmall")) as GameObject;
		LeaderCardSmall card = go.GetComponent<LeaderCardSmall>();
		card.Init(c, l);
		return card;
	}

	#region Methods
	public void Init(Card c, int l = 1)
	{
		// Init needs a card, because model.ID is read for the stats lookup without a null check.
		// Stats are fetched for the given level, 1 by default.
		model = c;
		level = l;
		stats = Managers.Card.GetCardStats(model.ID, level);

		// Background
		ScreenUtil.SetSprite(Portrait, model.LeaderPictureHUD, model.BundleID, "LeadersBosses", null);

		// Name
		if (NameText != null)
		{
		    NameText.text = model.Name;
		}
	}
	#endregion

	#region Interaction Methods
	public void SetOnClick(Action callback)
	{
		_OnClick = callback;
	}

	public void OnClick()
	{
		if (_OnClick != null)
            _OnClick();
    }
    #endregion
}
