/*
 * Lists mailbox messages newest first and shows the selected one with its rewards, letting the
 * player claim it, delete it or follow its link. Refresh rebuilds the list on Init and on every
 * MAILBOX_UPDATED message, then keeps or picks a selection and passes it to ShowDetails.
 * ShowDetails sets the buttons and rewards and marks unread mail as read. Claiming and deleting
 * block touch behind a loading popup until the mailbox manager's callback returns.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class MailboxPopup : Popup
{
	public tk2dUIScrollableArea ItemsScroller;
	public tk2dUILayoutContainerSizer ItemsContainer;

	public MailboxItemView SelectedItemView;
	public tk2dUIScrollableArea MessageScroller;

	public tk2dUIScrollableArea RewardsScroller;
	public tk2dUILayoutContainerSizer RewardsContainer;

	public GameObject ClaimButton;
	public GameObject DeleteButton;
	public GameObject LinkButton;

	public GameObject ItemPrefab;
	public GameObject RewardPrefab;

	private List<MailboxItemView> _items;
	private ServiceMailData _selectedMail;
	private int selectedItemID;

	private void Awake()
	{
		// Requests the messages and subscribes, so every later MAILBOX_UPDATED message rebuilds
		// the list.
		_items = new List<MailboxItemView>();

		Managers.Mailbox.GetMailMessages();

		Messenger.AddListener( "MAILBOX_UPDATED", Refresh );
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener( "MAILBOX_UPDATED", Refresh );
	}

	private void ClearItemsList()
	{
		foreach( var item in _items )
		{
			// Each view is removed from the layout before its object is destroyed, so the
			// container stops sizing around it.
			ItemsContainer.RemoveLayout( item.GetComponent<tk2dUILayout>() );
			Destroy( item.gameObject );
		}

		_items.Clear();
	}

	public MailboxPopup Init()
	{
		base.Init();

		// update the picker UI
		Refresh();

		return this;
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow ();

		Managers.Mailbox.HasNewMail = false;

		ShowDetails( _selectedMail );
	}

	private void Refresh()
	{
		ClearItemsList();

		// Sorted by Time descending, so index 0 is the newest message.
		var mail = Managers.Mailbox.GetAllMail().OrderByDescending( x => x.Time ).ToList();

		foreach( var item in mail )
		{
			var itemView = UnityEngine.GameObject.Instantiate( ItemPrefab ).GetComponent<MailboxItemView>();

			itemView.Init( item );

			itemView.SetOnTap( x => ShowDetails( x ) );
			itemView.name = "Item " + item.Type + "-" + item.MailID;

			ItemsContainer.AddLayout( itemView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem() );
			_items.Add( itemView );
		}

		// The scroll length follows the container's inner height once all items have been added.
		ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().y;

		// handle auto selecting the first item
		if( _selectedMail != null )
			_selectedMail = mail.Count > 0 ? Managers.Mailbox.GetMail( _selectedMail.MailID, _selectedMail.Type ) : null;

		// An existing selection is first looked up again from the manager by MailID and Type; if
		// nothing is selected after that, the newest item is picked.
		if( _selectedMail == null && _items.Count > 0 )
			_selectedMail = _items[0].model;

		// While the popup is inactive the details pane stays hidden, and OnAfterShow later shows
		// the stored selection.
		if( gameObject.activeSelf )
		{
			ShowDetails( _selectedMail );
		}
		else
		{
			SelectedItemView.gameObject.SetActive( false );
		}
	}

	public void ShowDetails( ServiceMailData itemData )
	{
		// The selection is stored even when it is null, in which case the details pane is hidden.
		_selectedMail = itemData;

		if( itemData == null )
		{
			SelectedItemView.gameObject.SetActive( false );
			return;
		}

		// setup the details view
		SelectedItemView.gameObject.SetActive( true );

		SelectedItemView.Init( itemData );
		SelectedItemView.MessageText.ForceMeshUpdate();

		// The mesh is updated first so that the text bounds give the real height for the scroller.
		MessageScroller.ContentLength = SelectedItemView.MessageText.bounds.size.y;

		// Claimable mail shows only Claim; other mail shows Delete, plus the link button when the
		// mail has a link.
		ClaimButton.SetActive( itemData.IsClaimable );
		DeleteButton.SetActive( !itemData.IsClaimable );

		LinkButton.SetActive( !itemData.IsClaimable && itemData.IsLinked );
		System.Array.ForEach( LinkButton.GetComponentsInChildren<TMPro.TextMeshPro>( true ), x => x.text = LanviMex.Utils.LocalizationUtil.LocalizeString( "GO", string.Format( "message_link_{0}_button", itemData.Link ) ) );

		// highlight the item in the list
		foreach( var item in _items )
		{
			// An item is highlighted only when both its MailID and its Type match.
			item.IsSelected = (item.model.MailID == itemData.MailID) && (item.model.Type == itemData.Type);
		}

		// check if mail is new
		if( _selectedMail.Status == ServiceMailData.STATUS_UNREAD )
		{
			// The local status is set as well, so reopening the message does not send another read
			// request.
			Managers.Mailbox.MarkMessageRead( _selectedMail.MailID, _selectedMail.Type );
			_selectedMail.Status = ServiceMailData.STATUS_READ;
		}

        // setup rewards
        if ( itemData.Reward.IsEmpty || LinkButton.activeSelf )
        {
            // Rewards are hidden when there are none or when the link button is showing;
            // LinkButton is set above, so this order matters.
            RewardsScroller.gameObject.SetActive( false );
        }
        else
        {
            RewardsScroller.gameObject.SetActive( true );
        
            RewardsContainer.Clear();

            foreach ( var r in itemData.Reward.Ordered )
            {
                var reward = UnityEngine.GameObject.Instantiate( RewardPrefab ).GetComponent<EventReward>();
            
                reward.init( itemData.Reward, r.Type, r.Index );

                RewardsContainer.AddLayout( reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem() );
            }
            // Rewards run horizontally, so the length is the inner width times the container's x
            // scale, and the scroll is reset to the start.
            RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x * RewardsContainer.transform.localScale.x;
            RewardsScroller.Value = 0;
        }
	}

	public void ClaimRewards()
	{
		IsTouchEnabled = false;
		var loading = Managers.Popup.Loading( LanviMex.Utils.LocalizationUtil.LocalizeUI( "Loading..." ) );

		Managers.Mailbox.ClaimMessageRewards( _selectedMail.MailID, _selectedMail.Type, x =>
		                                     {
		// The reward popup is queued only for a successful response with non-empty rewards; the
		// loading popup and touch are restored either way.
		if( x.Response.Result == true && x.Rewards != null && !x.Rewards.IsEmpty( false ) )
		{
			// show all the rewards we earned
			Managers.Popup.Load<RewardPopup>( null )
						  .Init( x.Rewards, null, true, null, "", true, true )
						  .ShowNext();
		}

		loading.Hide();
		IsTouchEnabled = true;
		                                     } );
	}

	public void DeleteMessage()
	{
		IsTouchEnabled = false;
		var loading = Managers.Popup.Loading( LanviMex.Utils.LocalizationUtil.LocalizeUI( "Loading..." ), null, null, true );

		// Touch stays off until the manager's callback runs.
		Managers.Mailbox.DeleteMessage( _selectedMail.MailID, _selectedMail.Type, x =>
		                               {
		loading.Hide();
		IsTouchEnabled = true;
		} );
	}

	// for linking
	public void GoToLink()
	{
		IsTouchEnabled = false;

		var args = new Dictionary<string, string>();

		// Each case navigates only when not already on the target screen. Several cases instead
		// broadcast the request directly when on Home, or pass it to Home as a navigation
		// argument.
		switch (_selectedMail.Link)
		{
		case ServiceMailData.LINK_ADVENTURE:
			if( Managers.Screen.CurrentScreen != TScreen.Map )
				Managers.Screen.NavigateTo( TScreen.Map );
			break;
		case ServiceMailData.LINK_ARENA:
			if( Managers.Screen.CurrentScreen != TScreen.PvP )
				Managers.Screen.NavigateTo( TScreen.PvP );
			break;
		case ServiceMailData.LINK_CHALLENGE:
			if( Managers.Screen.CurrentScreen != TScreen.Home )
			{
				args.Add( "SHOW_CHALLENGES", string.Empty );
				Managers.Screen.NavigateTo( TScreen.Home, args );
			}
			else
			{
				Messenger<int>.Broadcast( "SHOW_CHALLENGES", 0 );
			}
			break;
		case ServiceMailData.LINK_QUESTS:
			if( Managers.Screen.CurrentScreen != TScreen.EditDeck )
				Managers.Screen.NavigateTo( TScreen.EditDeck );
			break;
		case ServiceMailData.LINK_ITEMS:
			if( Managers.Screen.CurrentScreen != TScreen.Home )
			{
				args.Add( "SHOW_INVENTORY_POPUP", null );
				Managers.Screen.NavigateTo( TScreen.Home, args );
			}
			else
			{
				Messenger.Broadcast( "SHOW_INVENTORY_POPUP" );
			}
			break;
		case ServiceMailData.LINK_DECK:
			if( Managers.Screen.CurrentScreen != TScreen.Home )
			{
				args.Add( "SHOW_INVENTORY_POPUP", null );
				Managers.Screen.NavigateTo( TScreen.Home, args );
			}
			else
			{
				Messenger.Broadcast( "SHOW_INVENTORY_POPUP" );
			}
			break;
		case ServiceMailData.LINK_RESEARCH:
			if( Managers.Screen.CurrentScreen != TScreen.Research )
				Managers.Screen.NavigateTo( TScreen.Research );
			break;
		case ServiceMailData.LINK_RUMBLE:
			// From Home the message is broadcast directly, and from the guild war screen nothing
			// happens.
			if( Managers.Screen.CurrentScreen == TScreen.Home )
			{
				Messenger.Broadcast( "GO_TO_GUILD_WAR" );
			}
			else if( Managers.Screen.CurrentScreen != TScreen.GuildWar )
			{
				args.Add( "GO_TO_GUILD_WAR", null );
				Managers.Screen.NavigateTo( TScreen.Home, args );
			}
			break;
		case ServiceMailData.LINK_SHOP:
			if( Managers.Screen.CurrentScreen == TScreen.Home )
			{
				Messenger.Broadcast( "DISPLAY_SHOP" );
			}
			else if( Managers.Screen.CurrentScreen != TScreen.Shop )
			{
				args.Add( "DISPLAY_SHOP", null );
				Managers.Screen.NavigateTo( TScreen.Home, args );
			}
			break;
		}

		// The popup hides after every link, including links that match no case.
		Hide();
	}
}
