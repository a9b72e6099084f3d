/*
 * Shows the two cards of a combo recipe side by side, with an optional divider. `Init` loads each
 * card from its proxy the first time and hooks press and release so that holding a card shows its
 * traits. Combos the player does not own are shown face down.
 */
using LanviMex.Data;
using UnityEngine;

public class RecipeDisplay : MonoBehaviour
{
    public PrefabProxy CardProxy1;
    public PrefabProxy CardProxy2;
    public GameObject Divider;

    public CardViewFull Card1 { get; private set; }
    public CardViewFull Card2 { get; private set; }

    void Awake()
    {
        if (Card1 != null)
        {
            // Binds the traits handlers when the cards already exist at wake-up. `Init` binds them
            // for cards it loads itself.
            Card1.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
            Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
        }
        if (Card2 != null)
        {
            Card2.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
            Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
        }
    }

    /// <summary>
    /// Unhooks the handlers from the card UI items this view subscribed to.
    /// </summary>
    private void OnDestroy()
    {
        if (Card1 != null)
        {
            Card1.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
            Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;
        }
        
        if (Card2 != null)
        {
            Card2.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
            Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;
        }

    }

    public void Init(Combo combo, bool showDivider)
    {
        // Each card is loaded from its proxy only once, so calling `Init` again reuses the cards
        // and adds no second subscription.
        if (Card1 == null)
        {
            Card1 = CardProxy1.LoadPrefab().GetComponent<CardViewFull>();
            Card1.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
            Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
        }

        if (Card2 == null)
        {
            Card2 = CardProxy2.LoadPrefab().GetComponent<CardViewFull>();
            Card2.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
            Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
        }

        initRecipeDisplay(combo, Card1, Card2);

        Divider.SetActive(showDivider);
    }

    private void initRecipeDisplay(Combo combo, CardViewFull card1, CardViewFull card2)
    {
        // A combo not in the inventory is turned 180° around Y to show the card backs and is not
        // filled with card data.
        if (!Managers.Combo.IsComboInInventory(combo))
        {
            card1.transform.localEulerAngles = new Vector3(0, 180, 0);
            card2.transform.localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            // The combo's two card IDs fill the two views. The value 1 is passed unchanged to the
            // card view.
            card1.initialize(Managers.Card.GetCardByID(combo.comboCard1ID), 1);
            card2.initialize(Managers.Card.GetCardByID(combo.comboCard2ID), 1);
        }
    }

    private void OnDown(tk2dUIItem item)
    {
        // The pressed UI item must carry a `CardViewFull` on the same object, which is true for
        // cards loaded by `Init`.
        item.GetComponent<CardViewFull>().ShowTraits();
    }

    private void OnUp(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().HideTraits();
    }

}
