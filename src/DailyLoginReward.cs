/*
 * Renders one day of the daily login reward calendar. init shows the day label and the claimed
 * state. It then turns on the icon for the first reward type present, in a fixed priority order,
 * and writes that reward's amount into QuantityText. ShowClaimedAnimation is a coroutine that pops
 * in the claimed check mark.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using System.Collections;
using TMPro;
using UnityEngine;

public class DailyLoginReward : MonoBehaviour {
    public enum RewardType { Card, Pack, Salvage, Coins, Gems, LeaderToken, Item, XP }

    public Color UnclaimedTextColor;
    public Color ClaimedTextColor;
    public TextMeshPro DayText;
    public TextMeshPro QuantityText;
    public GameObject UnclaimedFrame;
    public GameObject ClaimedFrame;
    public GameObject ClaimedCheck;

    public GameObject CardReward;
    public GameObject PackReward;
    public GameObject SalvageReward;
    public GameObject SoftCurrencyReward;
    public GameObject HardCurrencyReward;
    public GameObject LeaderTokenReward;
    public GameObject RandomLeaderTokenReward;
    public    GameObject ItemReward;
    public GameObject MythicFragmentReward;
    public bool SetDayText = true;

    public ServiceLoginBonusRewardData model { get; private set; }

    /// <summary>
    /// ClaimedReward is a day number. A claimed day equal to it keeps its check mark hidden, while
    /// other claimed days show the check at once.
    /// </summary>
    public void init(ServiceLoginBonusRewardData rewardData, int ClaimedReward = 0) {
        model = rewardData;

        if (SetDayText) {
            DayText.text = LocalizationUtil.LocalizeUI("Day") + " " + model.Day;
        }
        DayText.color = model.IsClaimed ? ClaimedTextColor : UnclaimedTextColor;
        UnclaimedFrame.SetActive(!model.IsClaimed);
        ClaimedFrame.SetActive(model.IsClaimed);
        ClaimedCheck.SetActive(model.IsClaimed && model.Day != ClaimedReward);


        // Every reward icon is hidden first, then at most one is turned on. Each branch below runs
        // only while numRewards is still 0, so the order card, pack, leader XP, soft currency,
        // hard currency, salvage, items decides which reward is shown. For example, a day with
        // both a pack and coins shows only the pack.
        int numRewards = 0;
        CardReward.SetActive(false);
        PackReward.SetActive(false);
        SalvageReward.SetActive(false);
        SoftCurrencyReward.SetActive(false);
        HardCurrencyReward.SetActive(false);
        LeaderTokenReward.SetActive(false);
        RandomLeaderTokenReward.SetActive(false);
        ItemReward.SetActive(false);
        MythicFragmentReward.SetActive(false);

        // If the card ID is not found, nothing is shown here and the next reward type gets its
        // chance.
        if (model.Cards.Count > 0 && numRewards < 1) {
            LanviMex.Data.Card card = Managers.Card.GetCardByID(model.Cards[0].ID);
            if (card != null) {
                CardReward.SetActive(true);
                // The card's rarity is appended to the sprite name prefix, so rarity 3 selects
                // "icon_card_003".
                string cardBGString = "icon_card_00" + card.Rarity;
                CardReward.GetComponentInChildren<tk2dSprite>().SetSprite(cardBGString);
                QuantityText.text = string.Empty;
                numRewards++;
            }
        }

        if (model.Packs.Count > 0 && numRewards < 1) {
            PackReward.SetActive(true);
            string packBGString = "icon_pack1";
            ServiceStoreItemData pack = Managers.Store.GetStoreItemByID(model.Packs[0].ID);
            // Falls back to "icon_pack1" when the store item is missing or its icon name is empty.
            if (pack != null && pack.Icon != string.Empty) {
                packBGString = pack.Icon;
            }
            PackReward.GetComponentInChildren<tk2dSprite>().SetSprite(packBGString);
            // A quantity of 3 gives "x3", and a single pack shows no quantity.
            QuantityText.text = model.Packs[0].Quantity > 1 ? "x" + model.Packs[0].Quantity : string.Empty;
            numRewards++;
        }

        if (model.LeaderXP > 0 && numRewards < 1) {
            // A LeaderTokenID of -1 shows the random leader token icon. Otherwise the token is
            // drawn from the card with that ID, and an unknown ID shows nothing here.
            if (model.LeaderTokenID == -1) {
                RandomLeaderTokenReward.SetActive(true);
                QuantityText.text = "+" + model.LeaderXP;
                numRewards++;
            }
            else {
                LanviMex.Data.Card card = Managers.Card.GetCardByID(model.LeaderTokenID);
                if (card != null) {
                    LeaderTokenReward.SetActive(true);
                    LeaderTokenReward leaderTokenReward = LeaderTokenReward.GetComponent<LeaderTokenReward>();
                    leaderTokenReward.init(card, model.LeaderXP);
                    QuantityText.text = "+" + model.LeaderXP;
                    numRewards++;
                }
            }
        }

        if (model.SoftCurrency > 0 && numRewards < 1) {
            SoftCurrencyReward.SetActive(true);
            QuantityText.text = "+" + model.SoftCurrency;
            numRewards++;
        }
        if (model.HardCurrency > 0 && numRewards < 1) {
            HardCurrencyReward.SetActive(true);
            QuantityText.text = "+" + model.HardCurrency;
            numRewards++;
        }

        if (model.SalvagePoints > 0 && numRewards < 1) {
            SalvageReward.SetActive(true);
            QuantityText.text = "+" + model.SalvagePoints;
            numRewards++;
        }

        if (model.Items.Count > 0 && numRewards < 1) {
            ServiceItemData itemData = Managers.Items.GetItem(model.Items[0].ItemID);
            // A mythic fragment is drawn as a fragment of the card whose ID equals the item's
            // ItemID.
            if (itemData.IsMythicFragment) {
                MythicFragmentReward.SetActive(true);
                var fragItemView = MythicFragmentReward.GetComponentInChildren<CardFragment>();
                var card = Managers.Card.GetCardByID(itemData.ItemID);
                fragItemView.initialize(card);
                QuantityText.text = "+" + model.Items[0].Number;
            }
            else {
                ItemReward.SetActive(true);
                ItemReward.GetComponent<ItemView>().initialize(model.Items[0].ItemID);
                QuantityText.text = "+" + model.Items[0].Number;
            }
            numRewards++;
        }
    }

    /// <summary>
    /// Waits 0.25 seconds, then scales the check from 0.25 to 1.5 over 0.25 seconds and back to 1
    /// over 0.1 seconds. The final 0.35 second wait equals the chain's length, so a caller yielding
    /// on this coroutine resumes once the pop has finished.
    /// </summary>
    public IEnumerator ShowClaimedAnimation() {
        yield return new WaitForSeconds(0.25f);
        ClaimedCheck.SetActive(true);
        ClaimedCheck.transform.localScale = Vector3.one * 0.25f;
        GoTweenChain anim = new GoTweenChain();
        anim.autoRemoveOnComplete = true;
        anim.append(new GoTween(ClaimedCheck.transform, 0.25f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadIn)));
        anim.append(new GoTween(ClaimedCheck.transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
        anim.play();
        yield return new WaitForSeconds(0.35f);
    }
}
