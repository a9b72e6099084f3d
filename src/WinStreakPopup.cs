/*
 * Declares a popup type with no members beyond those it inherits from Popup.
 */
using UnityEngine;
using DorvaDex;


public class WinStreakPopup : Popup {
}
