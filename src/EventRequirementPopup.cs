/*
 * Explains an event entry restriction and offers one action button. Init shows either a unit type
 * logo or a leader card for the restriction ID, then sets the message and picks the button label
 * and action. For deck requirements the button opens the deck editor. Otherwise it hides this
 * popup and opens leader selection once the hide completes.
 */
using UnityEngine;
using TMPro;
using LanviMex;
using LanviMex.Utils;

public class EventRequirementPopup : Popup {
  public GameObject EditDeckButton;
  public GameObject CloseButton;
  public LeaderCard LeaderImage;
  public tk2dSprite IPImage;

  public TextMeshPro Title;
  public TextMeshPro Message;
  public TextMeshPro[] ButtonTexts;

  private System.Action _OnEditDeckClick;
  public EventRequirementPopup Init(string message, int restrictionID, bool isIPRestriction, bool isDeckRequirement = false) {
    base.Init();
    if (isIPRestriction) {
      IPImage.gameObject.SetActive(true);
      LeaderImage.gameObject.SetActive(false);
      IPImage.SetSprite(Managers.Card.GetUnitTypeByID(restrictionID).Logo);
    } else {
      IPImage.gameObject.SetActive(false);
      LeaderImage.gameObject.SetActive(true);
      LeaderImage.Init(Managers.Card.GetCardByID(restrictionID), 1);
    }

    Message.text = message;

    if (isDeckRequirement) {
      foreach (TextMeshPro t in ButtonTexts) {
        t.text = LocalizationUtil.LocalizeUI("Edit Deck");
      }
      _OnEditDeckClick = delegate {
        Managers.Screen.NavigateTo(TScreen.EditDeck);
      };
    } else {
      foreach (TextMeshPro t in ButtonTexts) {
        t.text = LocalizationUtil.LocalizeUI("Select Hero");
      }

      _OnEditDeckClick = delegate {
        // Leader selection is opened from the hide callback, so it appears only after this popup
        // has closed.
        setOnHide((Popup p) =>{
          Managers.Popup.Load<LeaderSelectPopup>().Init().Show();
        });
        Hide();
      };
    }
    return this;
  }

  public void OnEditDeckClick() {
    // Runs the action chosen in Init. The field is null until Init has run.
    _OnEditDeckClick();
  }
}
