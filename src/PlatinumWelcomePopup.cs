/*
 * Popup type with no members of its own; its behavior comes entirely from Popup.
 */
using UnityEngine;

public class PlatinumWelcomePopup : Popup {

}
