/*
 * Shows the bonuses of one boost reward tier. Init stores the data, writes the gold, card, token
 * and stone labels, and then calls RefreshDisplay. RefreshDisplay turns the Fill overlay on or off
 * from the player's current boost state, so it can be called again whenever that state changes.
 */
using UnityEngine;

public class BoostReward : MonoBehaviour
{
    
    public GameObject Fill;
    public TMPro.TextMeshPro CoinBonusText;
    public TMPro.TextMeshPro CardBonusText;
    public TMPro.TextMeshPro TokenBonusText;
    public TMPro.TextMeshPro StoneBonusText;
	public GameObject StoneBonus;

    private ServiceBoostRewardData model;
        
    /// <summary>
    /// Returns early when Init has not run yet, because model is still null.
    /// </summary>
    void Start()
    { 
        RefreshDisplay();
    }

    public void Init( ServiceBoostRewardData boostData)
    {
        model = boostData;

        // Gold is a fraction, so 0.25 becomes 25 and shows as "+25%".
        float goldBonusPercentage = model.Gold * 100.0f;
        CoinBonusText.text = "+" + string.Format("{0:0}", goldBonusPercentage) + "%";
        
        // Adds 1 to turn a bonus into a multiplier, so 0.5 shows as "x1.5".
        float cardBonusLevel = model.Card + 1.0f;
        CardBonusText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Chance") + " x" + string.Format("{0:0.0}", cardBonusLevel);
        float tokenBonusLevel = model.Token + 1.0f;
        TokenBonusText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Chance") + " x" + string.Format("{0:0.0}", tokenBonusLevel);

		// The stone row is hidden unless the bonus is positive. The value is already a percentage,
		// so 2.5 shows as "+2.5%".
		if(model.Stones>0.0f){
			StoneBonus.SetActive(true);
			float stoneBonusPercentage = model.Stones;
			StoneBonusText.text = "+" + string.Format("{0:0.0}", stoneBonusPercentage) + "%";
		}else{
			StoneBonus.SetActive(false);
		}

        
        RefreshDisplay();
    }

    public void RefreshDisplay()
    {
        if( model == null )
            return;

        // Fill shows only while the player is below this tier's level and no loot boost is active.
        Fill.SetActive( Managers.Player.BoostLevel < model.Level && !Managers.Player.UserData.LootBoostActive);
    }

   
}
