/*
 * Shows a card at its current level beside the same card at its max level, animating the current
 * card out of the tapped source card on screen. Init loads both card views on first use, fills
 * them and hides everything. PopInAnimation then flies the current card in from the source card
 * and grows the max card in after it. PopOutAnimation sends the current card back to the source
 * card, which is shown again. While shown, pressing a card shows its traits, releasing hides them,
 * and tapping opens a shared card info popup that hides this popup's contents while it is open.
 */
using UnityEngine;

using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// Side-by-side comparison of current card stats vs max level 
/// </summary>
public class MaxFusionPreviewPopup : Popup
{
    public PrefabProxy CardProxy;
    public PrefabProxy MaxCardProxy;
    public GameObject UIContainer;
    public GameObject CardInfoPopupPrefab;

    public CardViewFull Card
    {
        get;
        private set;
    }

    public CardViewFull MaxCard
    {
        get;
        private set;
    }

    CardViewFull sourceCard;

    private CardInfoPopup cardInfoPopup;

    void Awake()
    {
        // The info popup is loaded once per component and kept alive across hides, so every tap
        // reuses the same instance.
        this.cardInfoPopup = Managers.Popup.Load<CardInfoPopup>(this.CardInfoPopupPrefab);
        this.cardInfoPopup.ShowUpgrade = false;
        this.cardInfoPopup.DontDestroyOnHide = true;

        // While the info popup is up, this popup's cards and UI are hidden, and they come back
        // when it closes. Both handlers dereference Card and MaxCard, so they rely on Init having
        // run.
        this.cardInfoPopup.setOnShow((Popup a) => {
            this.Card.gameObject.SetActive(false);
            this.MaxCard.gameObject.SetActive(false);
            this.UIContainer.SetActive(false);
            
        });
        this.cardInfoPopup.setOnHide((Popup a) => {
            this.Card.gameObject.SetActive(true);
            this.MaxCard.gameObject.SetActive(true);
            this.UIContainer.SetActive(true);
        });
    }

    public MaxFusionPreviewPopup Init(ServiceCardData cardData, CardViewFull SourceCard)
    {
        base.Init();
        // Card views are loaded from the proxies only on the first Init. Later calls reuse them
        // and just reinitialize their data.
        if (Card == null)
            Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
        
        if (MaxCard == null)
            MaxCard = MaxCardProxy.LoadPrefab().GetComponent<CardViewFull>();

        Card.initialize (cardData, CardView.CardStatus.offScreen);
        // The max-level card is built from the same CardID, with the level taken from
        // Stats.MaxLevel.
        MaxCard.initialize (new ServiceCardData(cardData.CardID, cardData.Stats.MaxLevel), CardView.CardStatus.offScreen);

        // Both animations read the source card's transform, so it must be set before the popup is
        // shown or hidden.
        sourceCard = SourceCard;

        PopAnimation = TPopAnimation.Custom;

        ShowSound = "UI/lanvimex_swipe";
        HideSound = "UI/lanvimex_swipe";

        // Everything starts hidden. PopInAnimation reveals the card, the max card and the UI in
        // sequence.
        Card.gameObject.SetActive(false);
        MaxCard.gameObject.SetActive(false);
        UIContainer.SetActive(false);
        return this;
    }
    


    public override void OnAfterShow()
    {
        base.OnAfterShow();
        // Handlers are added on every show and removed in OnHide. This pairing keeps repeated
        // shows from stacking duplicate subscriptions.
        Card.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
        Card.GetComponent<tk2dUIItem>().OnUpUIItem += OnUp;
        Card.GetComponent<tk2dUIItem>().OnClickUIItem += OnTap;

        MaxCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
        MaxCard.GetComponent<tk2dUIItem>().OnUpUIItem += OnUp;
        MaxCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnTap;
    }

    public override void OnHide()
    {
        base.OnHide();
        Card.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
        Card.GetComponent<tk2dUIItem>().OnUpUIItem -= OnUp;
        Card.GetComponent<tk2dUIItem>().OnClickUIItem -= OnTap;

        MaxCard.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
        MaxCard.GetComponent<tk2dUIItem>().OnUpUIItem -= OnUp;
        MaxCard.GetComponent<tk2dUIItem>().OnClickUIItem -= OnTap;
    }

    public override AbstractGoTween PopInAnimation()
    {
        transform.localScale = Vector3.one;
        var result = new GoTweenFlow();
        result.autoRemoveOnComplete = true;

        // Running tweens on the card are stopped first so a pop-out still in progress does not
        // fight the pop-in.
        Go.killAllTweensWithTarget(Card.transform);
        sourceCard.gameObject.SetActive(false);
        // The card takes the source's world x and y but its parent's z. Its local scale is the
        // source's world scale divided by the parent's x scale: for example, 0.5 / 2 = 0.25, which
        // looks the same size as the source under that parent.
        Card.transform.position = new Vector3 (sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z);
        Card.transform.localScale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;
        Card.gameObject.SetActive(true);


        var cardTween = new GoTweenChain();
        cardTween.autoRemoveOnComplete = true;
        // The card shrinks to 0.9 while moving to the center over 0.15s, then settles at 1 over
        // 0.1s. The UI appears when this 0.25s chain ends.
        cardTween.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
        cardTween.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));


        cardTween.setOnCompleteHandler((a) => {
            this.UIContainer.SetActive(true);

        });
        result.insert(0f, cardTween);


        Go.killAllTweensWithTarget(this.MaxCard.transform);
        var maxCardTween = new GoTweenChain();
        maxCardTween.autoRemoveOnComplete = true;
        // The max card starts at half size, overshoots to 1.5 over 0.2s, dips to 0.9, then settles
        // at 1 (0.45s in total). It is inserted at 0.15s, so the flow ends at 0.6s, and the card
        // only becomes visible when its chain begins.
        this.MaxCard.transform.localScale = Vector3.one * 0.5f;

        maxCardTween.append(new GoTween(this.MaxCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadInOut)));
        maxCardTween.append(new GoTween(this.MaxCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
        maxCardTween.append(new GoTween(this.MaxCard.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));

        maxCardTween.setOnBeginHandler((a) => {
            this.MaxCard.gameObject.SetActive(true);
        });

        result.insert(0.15f, maxCardTween);
        return result;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        var result = new GoTweenFlow();
        result.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);

        var popoutTween = new GoTweenChain();
        popoutTween.autoRemoveOnComplete = true;

        // The target is computed the same way as the pop-in start, so the card shrinks back onto
        // the source card's spot.
        Vector3 endPos = new Vector3 (sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z);
        Vector3 endScale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;
        popoutTween.setOnCompleteHandler((a) => {
            this.sourceCard.gameObject.SetActive(true);
            this.Card.gameObject.SetActive(false);
        });

        // The card bumps to 1.25 over 0.1s, then moves to the source over 0.15s. The UI and max
        // card hide when the chain begins; at the end the source card reappears and this card
        // hides.
        popoutTween.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1.25f).setEaseType(GoEaseType.QuadOut)));
        popoutTween.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(endScale).position(endPos).setEaseType(GoEaseType.QuadInOut)));
        popoutTween.setOnBeginHandler((a) => {
            this.UIContainer.SetActive(false);
            this.MaxCard.gameObject.SetActive(false);
        });


        result.insert(0f, popoutTween);
        return result;
    }

    public void OnDown(tk2dUIItem item)
    {
        // The handlers read the CardViewFull on the pressed item, so one set of handlers serves
        // both cards.
        item.GetComponent<CardViewFull>().ShowTraits();
    }

    public void OnUp(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().HideTraits();
    }

    public void OnTap(tk2dUIItem item)
    {
        CardViewFull cf = item.GetComponent<CardViewFull>();
        // Opens the shared info popup with the tapped card's data and view.
        this.cardInfoPopup.Init(cf.CardData, cf).Show();
    }
}
