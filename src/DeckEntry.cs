/*
 * One selectable deck in a list, showing the deck's name and leader portrait. It re-reads its deck
 * whenever a "DECK_UPDATED" message arrives, and it forwards taps and rename presses to callbacks
 * set by its owner.
 */
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class DeckEntry : MonoBehaviour {
    public tk2dSlicedSprite Frame;
    public TextMeshPro DeckNameText;
    public LeaderCardSmall LeaderPortrait;
    public GameObject SelectedCheck;
    public GameObject RenameButton;

    private System.Action _OnTap;
    private System.Action _OnRename;

    public ServiceDeckData Model { get; private set; }

    /// <summary>
    /// Selection is stored in the check mark's active state, and the frame switches between the
    /// yellow and blue sprites with it.
    /// </summary>
    public bool IsSelected {
        get {
            return SelectedCheck.activeSelf;
        }
        set {
            SelectedCheck.SetActive(value);
            Frame.SetSprite(value ? "btn_yellow" : "btn_blue");
        }
    }

    void Awake() {
        Messenger.AddListener("DECK_UPDATED", updateDeckEntry);
    }

    void OnDestroy() {
        Messenger.RemoveListener("DECK_UPDATED", updateDeckEntry);
    }

    /// <summary>
    /// Looks the deck up again by its ID and keeps the current rename button state as the editable
    /// flag.
    /// </summary>
    void updateDeckEntry() {
        int deckID = Model.DeckID;
        initialize(Managers.Deck.GetDeckByID(deckID), RenameButton.activeSelf);
    }


    #region initialization
    public void initialize(ServiceDeckData data, bool editable = true) {
        Model = data;
        DeckNameText.text = Model.Name;
        LeaderPortrait.Init(Model.commander.BaseCard, 1);
        RenameButton.SetActive(editable);
    }
    #endregion

    #region delegate callback functions
    public void SetOnTap(System.Action onTap) {
        _OnTap = onTap;
    }

    /// <summary>
    /// Does nothing when no callback has been set.
    /// </summary>
    public void OnTap() {
        if (_OnTap != null) {
            _OnTap.Invoke();
        }
    }

    public void SetOnRename(System.Action onRename) {
        _OnRename = onRename;
    }

    public void OnRename() {
        if (_OnRename != null) {
            _OnRename.Invoke();
        }
    }

    #endregion
}
