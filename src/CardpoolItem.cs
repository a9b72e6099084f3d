/*
 * Shows one card from a card pool as a list entry with an optional progress bar. initialize builds
 * the card view under ItemContainer and then sets Current and Max. The setters for Current and Max
 * push both values into ProgressBar, so the bar stays in step whenever either one changes. A tap
 * broadcasts the card for an info view, and press and release show and hide the card's traits.
 */
using LanviMex.Data;
using LanviMex.Utils;
using static Managers;
using UnityEngine;

// Cardpool list item

public class CardpoolItem : MonoBehaviour
{
    // Serialized properties
    public Transform ItemContainer;
    public GameObject ProgressContainer;
    public tk2dUIProgressBar ProgressBar;
    
    private int _current;
    private int _max;
    private ServiceCardData data;

    
    // Getters/Setters
    public CardViewFull CardSprite
    {
        get;
        private set;
    }
    
    public int Current
    {
        get { return _current; }
        set
        {
            _current = value;
            updateProgressText();
        }
    }
    
    public int Max
    {
        get { return _max; }
        set 
        {
            _max = value;
            updateProgressText();
        }
    }
    
    // Methods
    public void initialize(ServiceCardData data, int current, int max, bool showProgress=true)
    {
        this.data = data;
        
        // SetParent with false keeps the card's local values, so its scale and position are then
        // reset to sit at the container's origin.
        this.CardSprite = CardViewFull.instantiateCard(data.CardID, 1).GetComponent<CardViewFull>();
        this.CardSprite.V2 = true;
        this.CardSprite.transform.SetParent(ItemContainer, false);
        this.CardSprite.gameObject.SetLayer(ItemContainer.gameObject.layer, true);
        this.CardSprite.transform.localScale = Vector3.one;
        this.CardSprite.transform.localPosition = Vector3.zero;
        // The card's own collider is turned off, and presses reach the entry through OnTap, OnDown
        // and OnUp instead.
        this.CardSprite.GetComponent<BoxCollider>().enabled = false;
        
        this.Current = current;
        this.Max = max;
        // The progress part is hidden when showProgress is false or max is 0, even though Current
        // and Max are still set.
        ProgressContainer.SetActive(showProgress && max > 0);
    }
    
    private void updateProgressText()
    {
        ProgressBar.Value = _current;
        ProgressBar.MaxValue = _max;
    }
    
    public void OnTap()
    {
        Messenger<CardViewFull>.Broadcast("SHOW_CARD_INFO", CardSprite);
    }
    
    public void OnDown()
    {
        CardSprite.ShowTraits();
    }

    public void OnUp()
    {
        CardSprite.HideTraits();
    }
}
