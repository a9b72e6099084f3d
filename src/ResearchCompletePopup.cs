/*
 * Plays the reveal of a new combo card made from two cards, then hides itself after a fixed
 * sequence. Init prepares the three hidden or off-screen card views, the rarity effect and the
 * skeleton animation. OnAfterShow starts ShowCombo, which switches them on in timed steps while
 * touch stays off.
 */
using System.Collections;
using LanviMex.Data;
using Spine.Unity;
using UnityEngine;

public class ResearchCompletePopup : Popup
{
    public SkeletonAnimation Skeleton;

    public PrefabProxy ComboCardProxy;
    public PrefabProxy Card1Proxy;
    public PrefabProxy Card2Proxy;
    public Transform RarityEffect;
    public GameObject[] RarityPrefabs;

    public CardViewFull ComboCard { get; private set; }
    public CardViewFull Card1 { get; private set; }
    public CardViewFull Card2 { get; private set; }

    private int _index;

    public ResearchCompletePopup Init(ServiceComboCardData combo, int index)
    {
        base.Init();

        // The views are loaded from their proxies once and reused on later Init calls.
        if (ComboCard == null)
            ComboCard = ComboCardProxy.LoadPrefab().GetComponent<CardViewFull>();        
        if (Card1 == null)
            Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
        if (Card2 == null)
            Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();

        PopAnimation = TPopAnimation.None;
        ShowSound = "Research/lanvimex_discover_rarity_combo";
        HideSound = string.Empty;

        _index = index;

        Skeleton.gameObject.SetActive(false);

        Card1.initialize(new ServiceCardData(combo.ComboCard1ID, 1), CardView.CardStatus.offScreen);
        Card1.gameObject.SetActive(false);
        
        Card2.initialize(new ServiceCardData(combo.ComboCard2ID, 1), CardView.CardStatus.offScreen);
        Card2.gameObject.SetActive(false);

        ComboCard.initialize(combo, CardView.CardStatus.offScreen);

        RarityEffect.gameObject.SetActive(false);
        // Rarity indexes RarityPrefabs directly; a null entry leaves the effect holder empty.
        GameObject prefab = RarityPrefabs[ComboCard.CardData.Stats.Rarity];
        if (prefab != null)
        {
            prefab = Instantiate(prefab);
            prefab.transform.SetParent(RarityEffect, false);
        }

        // Index 1 plays the left-side reveal; any other index plays the right-side one.
        string animName = _index == 1 ? "Special Combo Reveal FX for New Combo Left" : "Special Combo Reveal FX for New Combo Right";

        Skeleton.state.ClearTrack(0);
        Skeleton.state.SetAnimation(0, animName, false);

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        IsTouchEnabled = false;

        StartCoroutine(ShowCombo());
    }

    /// <summary>
    /// The skeleton shows first, the cards one frame later, then the glow and effect after 3s.
    /// After 2s more for rarity above 4, or 1s otherwise, touch returns, and the popup hides itself
    /// 3s after that. PopSettle is set late so only the hide animates.
    /// </summary>
    private IEnumerator ShowCombo()
    {
        Skeleton.gameObject.SetActive(true);

        yield return null;

        Card1.gameObject.SetActive(true);
        Card2.gameObject.SetActive(true);

        yield return new WaitForSeconds(3);

        ComboCard.showRarityGlow();
        RarityEffect.gameObject.SetActive(true);

        yield return new WaitForSeconds(ComboCard.cardRarity > 4 ? 2f : 1f);

        PopAnimation = TPopAnimation.PopSettle;
        IsTouchEnabled = true;

        yield return new WaitForSeconds(3);

        Hide();
    }
}
