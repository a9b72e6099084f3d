/*
 * Shows one received card with a quick pop of the whole popup. On hide it shrinks the card back
 * onto the view it came from, or, with no source, to half scale where it is. The card view is
 * loaded from its proxy on the first Init and re-initialized on every Init.
 */
using UnityEngine;
using LanviMex.Data;

public class CardReceivedPopup : Popup {

	public PrefabProxy CardProxy;
	
	public CardViewFull Card { get; private set; }

	private CardViewFull _sourceCard;
	private ServiceCardData _cardData;
	#region Core Functions
	public CardReceivedPopup Init( ServiceCardData cardData, CardViewFull SourceCard = null ) {
		base.Init();
		if ( Card == null ) {
			Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		_cardData = cardData;
		_sourceCard = SourceCard;
		// Set up as a display only: off-screen status, no touch and no highlighted fields, but
		// registered so the tutorial can highlight it.
		Card.initialize( _cardData, CardView.CardStatus.offScreen );
		Card.V2 = true;
		Card.touchEnabled = false;
		Card.unhighlightAllCardFields();
		Managers.Tutorial.SetHighlightable( Card.gameObject );

		PopAnimation = TPopAnimation.Custom;

		HideSound = "UI/lanvimex_swipe";

		return this;
	}

	public override AbstractGoTween PopInAnimation() {
		GoTweenChain sequence = new GoTweenChain();
		sequence.autoRemoveOnComplete = true;
		// Starts at half size, grows to 1.1 in 0.1 seconds, then settles at 1 in 0.075.
		transform.localScale = new Vector3( 0.5f,0.5f,0.5f );
		GoTween a = new GoTween( transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f,1.1f,1.1f)).setEaseType( GoEaseType.QuadIn ) );
		GoTween b = new GoTween( transform, 0.075f, new GoTweenConfig().scale(new Vector3(1,1,1)).setEaseType( GoEaseType.QuadOut ) );

		sequence.append( a ).append( b );
		return sequence;
	}

	public override AbstractGoTween PopOutAnimation() {
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		// Stops any running tween on the card so it doesn't compete with the return tween.
		Go.killAllTweensWithTarget( Card.transform );
		GoTweenChain replaceSequence = new GoTweenChain();
		replaceSequence.autoRemoveOnComplete = true;
		// Without a usable source card, the card stays where it is and shrinks to half scale.
		bool validSource = ( _sourceCard != null && _sourceCard.transform != null );
		var targetpos = validSource ? new Vector3( _sourceCard.transform.position.x, _sourceCard.transform.position.y, Card.transform.parent.position.z ) : Card.transform.position;
		var targetscale = validSource ? _sourceCard.transform.lossyScale : Vector3.one * 0.5f;
		// Once the card has returned, the source reappears and this card is hidden, so only one
		// shows.
		replaceSequence.setOnCompleteHandler( (a) => { 
			if ( _sourceCard != null ) {
				_sourceCard.gameObject.SetActive( true );
			}
			Card.gameObject.SetActive( false ); 
		} );
		replaceSequence.append( new GoTween( Card.transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType( GoEaseType.QuadOut ) ) );
		replaceSequence.append( new GoTween( Card.transform, 0.15f, new GoTweenConfig().scale(targetscale).position( targetpos ).setEaseType( GoEaseType.QuadInOut ) ) );
		flow.insert( 0f, replaceSequence );
		return flow;
	}

	public override void OnShow() {
		base.OnShow();
		// While a tutorial runs, touch on this popup is turned off.
		if ( Managers.Tutorial.IsActive ) {
			IsTouchEnabled = false;
		}
	}
	#endregion
}
