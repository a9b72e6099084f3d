/*
 * Offers a recharge for a gem cost and runs the given action only if the player has enough gems.
 * The bool Init works out the cost and name for energy or stamina and passes them to the cost/name
 * Init. The message Init takes ready-made text instead. OnRechargeClick always hides the popup.
 * When gems are short, it first queues a not-enough-gems popup for after the hide, and that popup
 * can lead on to the shop.
 */
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class RechargePopup : Popup
{
    public TextMeshPro MessageText;
    public TextMeshPro CharacterText;
    public TextMeshPro[] CostTexts;
    public TextMeshPro[] ButtonTexts;
    public Transform[] CostIcons;
    public GameObject InventoryButton;
    
    private int _cost;
    private string _energyName;
    private System.Action _rechargeAction;

    /// <summary>
    /// Cost is the per-unit refill price times the missing units: price 2, max 30, current 25 gives
    /// 10. PVPEnergy switches to the stamina values and the stamina recharge.
    /// </summary>
    public RechargePopup Init(bool PVPEnergy = false)
    {
        string energyName = LocalizationUtil.getLocalizedString("UI Text/energy", "energy");

        int cost = Managers.Player.EnergyRefillCost * (Managers.Player.MaxEnergy - Managers.Player.Energy); 
        if (PVPEnergy)
        {
            energyName = LocalizationUtil.getLocalizedString("UI Text/stamina", "stamina");
            cost = Managers.Player.StaminaRefillCost * (Managers.Player.MaxStamina - Managers.Player.Stamina);
        }

        if (PVPEnergy)
            return Init(cost, energyName, () => Managers.Store.RechargeStamina());

        return Init(cost, energyName, () => Managers.Store.RechargeEnergy());
    }

    public RechargePopup Init(string message, string buttonText, int cost, System.Action rechargeAction)
    {
        base.Init();
        
        _rechargeAction = rechargeAction;
        _cost = cost;

        MessageText.text = message;
        CharacterText.text = LocalizationUtil.getLocalizedString("Messages/Recharge Chacter Text", "[BZZZZZZZZZZZZZZZZZZZ]");
        InventoryButton.SetActive(false);

        foreach (TextMeshPro text in CostTexts)
            text.text = _cost.ToString();
        foreach (TextMeshPro text in ButtonTexts)
            text.text = buttonText;

        // Moves the icons left as the number widens: x is 1.02 below 10, 0.84 below 100, and 0.72
        // otherwise, so a cost of 150 uses 0.72.
        foreach (Transform t in CostIcons)
            t.localPosition = new Vector3(_cost < 10 ? 1.02f : _cost < 100 ? 0.84f : 0.72f, t.localPosition.y, t.localPosition.z);

        return this;
    }

    public RechargePopup Init(int cost, string energyName, System.Action rechargeAction)
    {
        base.Init();
        
        _cost = cost;
        _energyName = energyName;
        _rechargeAction = rechargeAction;

        // The energy name replaces {x} here and is kept in _energyName for the gem message in
        // OnRechargeClick.
        string message = LocalizationUtil.getLocalizedString("Messages/Recharge Message", "Recharge {x} using gems?");
        message = message.Replace("{x}", _energyName);
        MessageText.text = message;
        CharacterText.text = LocalizationUtil.getLocalizedString("Messages/Recharge Chacter Text", "[BZZZZZZZZZZZZZZZZZZZ]");

        foreach (TextMeshPro text in CostTexts)
            text.text = _cost.ToString();
        foreach (TextMeshPro text in ButtonTexts)
            text.text = LocalizationUtil.LocalizeUI("Recharge");

        foreach (Transform t in CostIcons)
            t.localPosition = new Vector3(_cost < 10 ? 1.02f : _cost < 100 ? 0.84f : 0.72f, t.localPosition.y, t.localPosition.z);
        
        return this;
    }

    public void OnRechargeClick()
    {
        // This only compares the stored cost with the current gems; the delegate passed to Init
        // does the rest.
        if (Managers.Player.HardCurrency >= _cost)
        {
            _rechargeAction();
        }
        else
        {
            string title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
            string message = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Recharge Message", "Get more gems to recharge {x}.");
            message = message.Replace("{x}", _energyName);
            string actionText = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);

            var popup = Managers.Popup.Load<CallToActionPopup>();
            popup.Init(title, message, actionText, null, "HardCurrencyIconLarge", false, true);
            // The shop opens only after the player takes the call to action and that popup has
            // hidden.
            popup.setOnAction(delegate {
                popup.setOnHide(delegate {
                    Managers.Popup.Shop(2, "shop", "home_screen").Show();
                });
            });
            
            setOnHide(delegate {
                popup.Show();
            });
        }

        Hide();
    }

    private void ShowInventoryPopup()
    {
        Managers.Popup.Load<ItemsPopup>().Init().ShowNext();
        Hide();
    }
}
