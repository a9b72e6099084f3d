/*
 * Shows two combo cards side by side, each built once from its prefab proxy on the first Init call
 * and reused on later calls. Pressing a card shows its traits and releasing it hides them, and
 * OnDestroy removes those press and release handlers.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class ComboDisplay : MonoBehaviour {
    public PrefabProxy CardProxy1;
    public PrefabProxy CardProxy2;

    public CardViewFull Card1 { get; private set; }
    public CardViewFull Card2 { get; private set; }

    void Awake() {

    }

    void OnDestroy() {
        if (Card1 != null) {
            Card1.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
            Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;       
        }
        if (Card2 != null) {
            Card2.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
            Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;      
        }
    }

    /// <summary>
    /// Loads and wires each card only while its property is still null, so repeated calls subscribe
    /// OnDown and OnUp once per card.
    /// </summary>
    public void Init(Combo combo1, Combo combo2) {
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

        initComboDisplay(combo1, Card1);
        initComboDisplay(combo2, Card2);
    }

    /// <summary>
    /// A null combo hides the card. A combo not in the inventory is turned 180 degrees about Y
    /// instead of being filled in, and an owned one shows its result card.
    /// </summary>
    void initComboDisplay(Combo combo, CardViewFull card)
    {
        card.gameObject.SetActive(combo != null);
        if (combo == null)
            return;

        if (!Managers.Combo.IsComboInInventory(combo))
        {
            card.transform.localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            card.initialize(Managers.Combo.GetComboResultCard(combo), CardView.CardStatus.offScreen);
        }
    }

    void OnDown(tk2dUIItem item) {
        item.GetComponent<CardViewFull>().ShowTraits();
    }

    void OnUp(tk2dUIItem item) {
        item.GetComponent<CardViewFull>().HideTraits();
    }
}
