/*
 * Guild creation button. A factory loads the prefab from Resources and fills in the creation cost,
 * touchEnabled switches the CanvasGroup's interactable flag, and OnAction forwards taps to the
 * callback given to SetOnAction.
 */
using LanviMex;
using UnityEngine;

public class CreateGuildButton : MonoBehaviour {
    public TMPro.TextMeshProUGUI CostText;

    private System.Action _OnAction;
    private bool _touchEnabled;

    #region helper functions

    /// <summary>
    /// Loads "Prefabs/CreateGuildButton" and calls init, so the returned button already shows the
    /// current creation cost.
    /// </summary>
    public static CreateGuildButton Instantiate() {
        GameObject go = Instantiate(Resources.Load("Prefabs/CreateGuildButton")) as GameObject;
        CreateGuildButton createGuildButton = go.GetComponent<CreateGuildButton>();
        createGuildButton.init();
        return createGuildButton;
    }


    #endregion

    #region property callbacks
    public bool touchEnabled {
        get {
            return _touchEnabled;
        }

        set {
            if (value) {
                OnTouchEnable();
            }
            else {
                OnTouchDisable();
            }
        }
    }

    #endregion

    #region private methods
    void OnTouchEnable() {
        GetComponent<CanvasGroup>().interactable = true;
    }

    void OnTouchDisable() {
        GetComponent<CanvasGroup>().interactable = false;
    }
    #endregion


    public void init() {
        CostText.text = Managers.Guild.CreateGuildCost.ToString();
    }

    public void SetOnAction(System.Action callback) {
        _OnAction = callback;
    }

    /// <summary>
    /// Does nothing when no callback has been set.
    /// </summary>
    public void OnAction() {
        if (_OnAction != null) {
            _OnAction.Invoke();
        }
    }

}
