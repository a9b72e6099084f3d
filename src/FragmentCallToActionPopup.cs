/*
 * Lists where a card's fragments can be found, with one button per source up to the number of
 * buttons available, and sends the player to that event or store item when a button is tapped. An
 * optional callback runs before the navigation.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class FragmentCallToActionPopup : Popup
{
	public CardFragment Fragment;
	public tk2dUIItem[] ActionButtons;
	public GameObject CancelButton;
	public GameObject EmptyMessage;

	/// <summary>
	/// Kept so OnAction can look up the source behind a tapped button by its index.
	/// </summary>
	private List<ServiceCallToActionData> _whereToFind;

	private System.Action _OnAction;

	public FragmentCallToActionPopup Init(ServiceCardData mythicCard, bool DontHideOnAction = false, bool ShowCancelButton = true)
	{
		base.Init ();
		Fragment.initialize(mythicCard.BaseCard);

		_whereToFind = mythicCard.WhereToFind;

		EmptyMessage.SetActive(mythicCard.WhereToFind.Count == 0);

		// Buttons past the number of sources are hidden; sources past the number of buttons are
		// not shown.
		for(int i = 0; i < ActionButtons.Length; i++)
		{
			ActionButtons[i].gameObject.SetActive(i < mythicCard.WhereToFind.Count);

			if(i < mythicCard.WhereToFind.Count)
			{
				ServiceCallToActionData action = mythicCard.WhereToFind[i];
				// Copied into a local so each click handler keeps its own index rather than the
				// loop's final value.
				int index = i;

				ActionButtons[i].OnClick += () =>
				{
					OnAction(index);
				};

				// Only "event" and "store" sources get a label and icon here; other types keep
				// what the prefab shows.
				switch(action.ActionType)
				{
					case "event":
						ServiceEventData eventData = Managers.Events.GetEvent(action.ActionId);
						string eventName = eventData.Name;
						string spriteName = "Challenges";
						if(eventData.Type == ServiceEventData.EventType.GuildWar)
						{
							spriteName = "mm_guildWar";
						}

						ActionButtons[i].transform.GetComponentInChildren<TextMeshPro>().text = eventName;
            ActionButtons[i].transform.GetComponentInChildren<tk2dSprite>().SetSprite(spriteName);
						break;

					case "store":
						ServiceStoreItemData storeData = Managers.Store.GetStoreItemByID(action.ActionId);
						string storeName = storeData.Name;
						ActionButtons[i].transform.GetComponentInChildren<TextMeshPro>().text = storeName;
            ActionButtons[i].transform.GetComponentInChildren<tk2dSprite>().SetSprite("Shop");
						break;
				}
			}
		}

		CancelButton.SetActive(ShowCancelButton);

		return this;
	}

	public void setOnAction(System.Action callback)
	{
		_OnAction = callback;
	}

	/// <summary>
	/// Runs the caller's callback first, then navigates according to the source type.
	/// </summary>
	public void OnAction(int index)
	{
		if(_OnAction != null)
			_OnAction();
		
		ServiceCallToActionData action = _whereToFind[index];

		switch(action.ActionType)
		{
			case "event":
				ServiceEventData eventData = Managers.Events.GetEvent(action.ActionId);
				// Challenge and guild-war events go to the home screen with a screen parameter
				// naming what to open; brawls go to the PvP screen. Event sources do not hide this
				// popup.
				if(eventData.Type == ServiceEventData.EventType.Challenge)
				{
					Managers.Screen.NavigateTo(TScreen.Home);
					Managers.Screen.ScreenParams.Add("SHOW_CHALLENGES", action.ActionId.ToString());
				}
				else if(eventData.Type == ServiceEventData.EventType.GuildWar)
				{
					Managers.Screen.NavigateTo(TScreen.Home);
					Managers.Screen.ScreenParams.Add("GO_TO_GUILD_WAR", string.Empty);
				}
				else if(eventData.Type == ServiceEventData.EventType.Brawl)
				{
					Managers.Screen.NavigateTo(TScreen.PvP);
				}
				break;

			case "store":
				ServiceStoreItemData storeData = Managers.Store.GetStoreItemByID(action.ActionId);
				int tabIndex = 0;
				// Opens the shop on the store item's first tab, or on tab 0 when that entry is
				// null, then hides this popup.
				if(storeData.ShopTabs[0] != null)
				{
					tabIndex = storeData.shopTabValue(storeData.ShopTabs[0]);
				}
				// load store on selected tab choice...
				ShopPopup storePopup = Managers.Popup.Load<ShopPopup>(null).Init(tabIndex, "shop", "home_screen", false);
				storePopup.Show();
				Hide();	
				break;
		}
	}
}
