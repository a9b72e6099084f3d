/*
 * Shows a horizontally scrolling two-row grid of cards given by ID. It draws them with a fixed
 * pool of twelve card views and twelve new-tags, which are moved and re-initialized as columns
 * come into view. Init builds the pool once and sizes the scroll content. OnAfterShow starts
 * ShowRoutine to lay out the first cards, and clicking a card opens a shared info popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

public class CardListPopup : Popup {

	public GameObject Loading;
	public tk2dUIScrollableArea CardsScroller;
	public GameObject NewTagPrefab;
	public GameObject CardPrefab;
	public GameObject CardInfoPopupPrefab;

	private List<int> _list;
	private List<CardViewFull> _cards;
	private List<GameObject> _newtags;
	private CardInfoPopup _InfoPopup;
	/// <summary>
	/// Created on first use and kept across hides so card clicks reuse one popup; OnHide destroys
	/// it, after which the Unity null check makes this getter load a new one.
	/// </summary>
	public CardInfoPopup InfoPopup {
		get {
			if ( _InfoPopup == null ) {
				_InfoPopup = Managers.Popup.Load<CardInfoPopup>( CardInfoPopupPrefab );
				_InfoPopup.ShowUpgrade = false;
				_InfoPopup.DontDestroyOnHide = true;
			}
			return _InfoPopup;
		}
		private set {
			_InfoPopup = value;
		}
	}


	#region Core Functions

	public CardListPopup Init( List<int> cardIDs ) {
		base.Init();
		Loading.SetActive( true );
		CardsScroller.gameObject.SetActive( false );
		_list = cardIDs;
		// The pool is built only on the first Init; later Inits reuse the same twelve views with a
		// new ID list.
		if ( _cards == null ) {
			_cards = new List<CardViewFull>();
			_newtags = new List<GameObject>();
			for ( int n=0; n<12; n++ ) {
				var card = GameObject.Instantiate( CardPrefab ).GetComponent<CardViewFull>();
				ScreenUtil.SetLayer( card.gameObject, this.gameObject.layer );
				card.transform.SetParent( CardsScroller.contentContainer.transform, false );
				card.transform.localScale = 0.5f * Vector3.one;
				card.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
				_cards.Add( card );

				var newtag = (GameObject) GameObject.Instantiate( NewTagPrefab );
				ScreenUtil.SetLayer( newtag, this.gameObject.layer );
				newtag.transform.SetParent( CardsScroller.contentContainer.transform, false );
				_newtags.Add(newtag);
			}
		}

		// Two cards per column, 2.1 units apart, plus a 0.3 margin: 5 cards give 3 columns and a
		// length of 6.6.
		CardsScroller.ContentLength = Mathf.CeilToInt( _list.Count / 2f ) * 2.1f + 0.3f;

		return this;
	}

	public override void OnAfterShow() {
		base.OnAfterShow();
		StartCoroutine( ShowRoutine() );
	}

	public override void OnHide() {
		if ( _InfoPopup != null ) {
			Destroy( _InfoPopup.gameObject );
		}
		base.OnHide();
	}
	#endregion


	#region Input Callbacks
	private void OnCardClick( tk2dUIItem item ) {
		var card = item.GetComponent<CardViewFull>();
		ServiceCardData cardData = new ServiceCardData( card.cardID );
		this.InfoPopup.Init( cardData, card ).Show();
	}
	#endregion


	#region Effects
	/// <summary>
	/// Lays out cards while the scroller is still hidden, then waits one frame before swapping the
	/// loading indicator for the scroller.
	/// </summary>
	IEnumerator ShowRoutine() {
		OnScroll();
		yield return null; // wait a frame
		Loading.SetActive( false );
		CardsScroller.gameObject.SetActive( true );
	}

	void OnScroll() {
		float yoffset = 2.1f;
		// yoffset is the column spacing along x. At x = 0 this gives floor(-1.5) = -2, so slots 0
		// to 11 show indices 0 to 11.
		int offset = Mathf.FloorToInt( ( -CardsScroller.contentContainer.transform.localPosition.x - yoffset * 1.5f ) / yoffset );
		int row = _cards.Count / 2;
		for ( int i=0; i<_cards.Count; i++ ) {
			// The six slot columns form a ring. At x = -12.6 offset is 4: slot 0 gets set 10 and
			// index 12, while slot 10 gets set 5 and keeps index 10.
			int set = offset + row - i / 2;
			int index = ( set - set % row ) * 2 + i;
			if ( index < 0 || index >= _list.Count ) {
				_cards[i].gameObject.SetActive( false );
				_newtags[i].gameObject.SetActive(false);
				continue;
			}
			_cards[i].gameObject.SetActive( true );
			Card cardData = Managers.Card.GetCardByID( _list[index] );
			_newtags[i].gameObject.SetActive( GameTime.seconds - cardData.ReleaseTime < 1209600); // 14 days
			// A slot already holding this card keeps its view and position; only its new-tag
			// visibility is refreshed.
			if ( _cards[i].cardID == _list[index] )
				continue;

			// Even indices go on the top row and odd ones on the bottom, in column index / 2.
			_cards[i].transform.localPosition = new Vector3( 1.2f + index / 2 * yoffset, index % 2 == 0 ? 1.5f : -1.5f, 0 );
			_cards[i].initialize( cardData );
			_cards[i].ShowTraits();
			_newtags[i].transform.localPosition = _cards[i].transform.localPosition;
		}
	}
	#endregion


}
