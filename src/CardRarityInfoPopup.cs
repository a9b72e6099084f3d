/*
 * Presents a card at every rarity level. The tapped source card is hidden, and the view for its
 * rarity grows out from the same screen spot. The other rarities drop in from above, and their
 * labels play once all tweens end. Pop-out reverses this and gives visibility back to the source
 * card. The views load from proxies on the first Init, and the mythic-rarity tutorial flag decides
 * whether slot 0 or the last slot is left out.
 */
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Data;

public class CardRarityInfoPopup : Popup {

	public PrefabProxy[] CardProxies;
	public Animator[] RarityTexts;
	public GameObject RarityScroller;

	/// <summary>
	/// Index n holds rarity n + 1, matching the Rarity - 1 lookups below.
	/// </summary>
	public CardViewFull[] Cards { get; private set; } 

	private CardViewFull _sourceCard;
	#region Core Functions
	public CardRarityInfoPopup Init( List<Card> cards, CardViewFull SourceCard ) {
		base.Init();
		// Views are created once; each rarity label is reparented onto its card so it moves with
		// it.
		if ( Cards == null ) {
			Cards = new CardViewFull[ CardProxies.Length ];
			for ( int n=0; n<CardProxies.Length; n++ ) {
				Cards[ n ] = CardProxies[ n ].LoadPrefab().GetComponent<CardViewFull>();
				RarityTexts[n].transform.SetParent( Cards[n].transform );
			}
		}

		_sourceCard = SourceCard;
		// With the tutorial flag, incoming cards are written one slot higher, leaving slot 0
		// unused.
		int startindex = 0;
		if ( Managers.Player.ConfigData.MythicRarityTutorialEnabled ) {
			startindex = 1;
		}

		for ( int n=0; n<Cards.Length; n++ ) {
			if ( n < cards.Count ) {
				// The slot for the source card's rarity gets the source card's own data instead of
				// the list entry. With the flag set and rarity 3, n = 1 fills Cards[2] from the
				// source card's ID.
				if ( n != _sourceCard.CardData.Stats.Rarity - 1 - startindex ) {
					Cards[n+startindex].initialize( cards[n] );
				} else {
					Cards[n+startindex].initialize( Managers.Card.GetCardByID( SourceCard.CardData.CardID ) );
				}
			}
			// Every slot starts hidden; PopInAnimation decides which to show.
			Cards[n].gameObject.SetActive( false );
		}

		if ( Managers.Player.ConfigData.MythicRarityTutorialEnabled ) {
			this.RarityScroller.transform.localPosition = new Vector3( -2.4f, 0, 0 );
		}

		PopAnimation = TPopAnimation.Custom;

		ShowSound = "UI/lanvimex_swipe";
		HideSound = "UI/lanvimex_swipe";

		foreach ( Animator RarityText in RarityTexts ) {
			RarityText.gameObject.SetActive(false);
		}
		return this;
	}

	public override AbstractGoTween PopInAnimation() {
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		_sourceCard.gameObject.SetActive( false );
		CardViewFull replacementCard = this.Cards[ _sourceCard.CardData.Stats.Rarity - 1 ];
		// Starts at the source card's world x and y but keeps the depth of its own parent.
		replacementCard.transform.position = new Vector3( _sourceCard.transform.position.x, _sourceCard.transform.position.y, replacementCard.transform.parent.position.z );
		// Dividing the source's world scale by the parent's scale makes the copy appear the same
		// size as the source.
		replacementCard.transform.localScale = _sourceCard.transform.lossyScale / replacementCard.transform.parent.localScale.x;
		replacementCard.gameObject.SetActive(true);
		replacementCard.showRarityGlow();

		GoTweenChain replaceSequence = new GoTweenChain();
		replaceSequence.autoRemoveOnComplete = true;
		// From 0.25 seconds in, grows to 1.1 while moving to the centre, then settles at 1.0,
		// taking 0.25 seconds in all.
		replaceSequence.append( new GoTween( replacementCard.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition( Vector3.zero ).setEaseType( GoEaseType.QuadIn ) ) );
		replaceSequence.append( new GoTween( replacementCard.transform, 0.1f, new GoTweenConfig().scale(1.0f).localPosition( Vector3.zero).setEaseType( GoEaseType.QuadOut ) ) );
		flow.insert( 0.25f, replaceSequence );

		for ( int n=0; n<Cards.Length; n++ ) {
			// These two checks skip the slot left out by the tutorial flag, matching the slots
			// Init filled.
			if ( n == 0 && Managers.Player.ConfigData.MythicRarityTutorialEnabled )
				continue;
            if (n == Cards.Length - 1 && !Managers.Player.ConfigData.MythicRarityTutorialEnabled)
				continue;
			if ( n != _sourceCard.CardData.Stats.Rarity - 1 ) {
				// Other rarities start 10 units above. From 0.5 seconds they overshoot to -0.5,
				// then settle at zero.
				Cards[n].transform.localPosition = new Vector3( 0, 10f, 0 );
				Cards[n].gameObject.SetActive( true );
				Cards[n].showRarityGlow();
				GoTweenChain sequence = new GoTweenChain();
				sequence.autoRemoveOnComplete = true;
				sequence.append( new GoTween( Cards[n].transform, 0.2f, new GoTweenConfig().localPosition( new Vector3(0,-0.5f,0) ).setEaseType( GoEaseType.QuadIn ) ) );
				sequence.append( new GoTween( Cards[n].transform, 0.1f, new GoTweenConfig().localPosition( Vector3.zero).setEaseType( GoEaseType.QuadOut ) ) );
				flow.insert( 0.5f, sequence );
			}
		}

		// Labels are shown and played only after the whole flow finishes, once every card has
		// landed.
		flow.setOnCompleteHandler( (currentTween) => {
			foreach ( Animator RarityText in RarityTexts ) {
				RarityText.gameObject.SetActive(true);
				RarityText.Play("tutorial");
			}
		});

		return flow;
	}

	public override AbstractGoTween PopOutAnimation() {
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		// Labels hide at once so they don't move out with the cards.
		foreach ( Animator RarityText in RarityTexts ) {
			RarityText.gameObject.SetActive(false);
		}
		CardViewFull replacementCard = this.Cards[ _sourceCard.CardData.Stats.Rarity - 1 ];
		GoTweenChain replaceSequence = new GoTweenChain();
		replaceSequence.autoRemoveOnComplete = true;
		// Target position and scale are read when pop-out starts, with the same formula as pop-in,
		// so the copy returns to where the source sits.
		var targetpos = new Vector3( _sourceCard.transform.position.x, _sourceCard.transform.position.y, replacementCard.transform.parent.position.z );
		var targetscale = _sourceCard.transform.lossyScale / replacementCard.transform.parent.localScale.x;
		// After the return tween, the source card shows again if it still exists and the copy
		// hides, so only one of them is visible.
		replaceSequence.setOnCompleteHandler( (a) => {
			if ( _sourceCard != null ) {
				_sourceCard.gameObject.SetActive( true );
			}
			replacementCard.gameObject.SetActive( false ); 
		} );
		replaceSequence.append( new GoTween( replacementCard.transform, 0.1f, new GoTweenConfig().scale( 0.9f ).setEaseType( GoEaseType.QuadOut ) ) );
		replaceSequence.append( new GoTween( replacementCard.transform, 0.15f, new GoTweenConfig().scale( targetscale ).position( targetpos).setEaseType( GoEaseType.QuadInOut ) ) );
		flow.insert( 0.25f, replaceSequence );

		for ( int n=0; n<Cards.Length; n++ ) {
			if ( n == 0 && Managers.Player.ConfigData.MythicRarityTutorialEnabled )
				continue;
            if (n == Cards.Length - 1 && !Managers.Player.ConfigData.MythicRarityTutorialEnabled)
				continue;
			if ( n != _sourceCard.CardData.Stats.Rarity - 1 ) {
				GoTweenChain sequence = new GoTweenChain();
				sequence.autoRemoveOnComplete = true;
				sequence.append( new GoTween( Cards[n].transform, 0.1f, new GoTweenConfig().localPosition( new Vector3(0,-0.5f,0) ).setEaseType( GoEaseType.QuadIn ) ) );
				sequence.append( new GoTween( Cards[n].transform, 0.2f, new GoTweenConfig().localPosition( new Vector3(0,10,0)).setEaseType( GoEaseType.QuadOut ) ) );
				// Other cards leave at time 0, dipping to -0.5 then rising to 10, while the
				// replacement waits until 0.25 seconds.
				flow.insert( 0, sequence );
			}
		}
		
		return flow;
	}
	#endregion
}
