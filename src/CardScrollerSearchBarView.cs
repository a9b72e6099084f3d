/*
 * Drives the search bar and sort menu above a card list. Awake finds the mask, menu and input
 * children by name, then sets the sort to Unsorted and the search text to empty. The sort buttons
 * update their colors, change sortOrder and fire OnChange only when the order really changes, and
 * then toggle the menu. SearchCards does the same for the input text. Opening the menu disables
 * touch right away, while closing is delayed 0.25 seconds and then re-enables touch.
 * ResetSearchAndSort clears the input and fades out the sort buttons without firing OnChange.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CardScrollerSearchBarView : MonoBehaviour
{
    /// <summary>
    /// Listeners receive the bar together with its current sort order and search text.
    /// </summary>
    public delegate void ChangeHandler(CardScrollerSearchBarView searchBar, TSortOrder sortOrder, string searchText);

    public enum TSortOrder
    {
        Unsorted,
        Alpha,
        Attack,
        Defense,
    }
    
    public event ChangeHandler OnChange;

    public TSortOrder sortOrder
    {
        get;
        private set;
    }

    public string searchText
    {
        get;
        private set;
    }

    public Button SortButton;
    public Transform SortMenuContainer;

    private GameObject modalMask;
    private GameObject sortMenu;
    private GameObject searchInputField;

    public Action OnTouchEnabled; // Called when the sort menu closes
    public Action OnTouchDisabled; // Called when the sort menu opens

    void Awake()
    {
        // The children must be named exactly "ModalMask", "SortMenuPanel" and "SearchInputField".
        // Otherwise gameObject throws on a null lookup.
        modalMask = transform.FindChild("ModalMask").gameObject;
        sortMenu = transform.FindChild("SortMenuPanel").gameObject;
        searchInputField = transform.FindChild("SearchInputField").gameObject;

        sortOrder = TSortOrder.Unsorted;
        searchText = string.Empty;

        if (SortMenuContainer != null)
        {
            // Passing true keeps the world position while the element changes parent.
            modalMask.transform.SetParent(SortMenuContainer, true);                //Force the modal mask to the top of the stacking order
            sortMenu.transform.SetParent(SortMenuContainer, true);                 //Force the sort menu to the top of the stacking order
        }
    }

    private void TriggerChange()
    {
        if (OnChange != null)
        {
            OnChange(this, sortOrder, searchText);
        }
    }

    public void HideModal()
    {
        // HideSortMenu runs by name through Invoke, so renaming that method breaks this delay.
        Invoke("HideSortMenu",.25f);
    }

    public void ToggleSortMenuOpen()
    {
        // The menu's active state decides the direction. Opening happens at once, and closing
        // waits 0.25 seconds.
        if (sortMenu.gameObject.activeSelf)
        {
            Invoke("HideSortMenu", 0.25f);
        }
        else
        {
            if (OnTouchDisabled != null)
            {
                OnTouchDisabled();
            }

            SortButton.enabled = true; // so that it can be pressed to close
            modalMask.SetActive(true);
            sortMenu.SetActive(true);
        }
    }

    /// <summary>
    /// Re-enables touch first and then hides both the mask and the menu.
    /// </summary>
    private void HideSortMenu()
    {
        if (OnTouchEnabled != null)
        {
            OnTouchEnabled();
        }

        modalMask.SetActive(false);
        sortMenu.SetActive(false);
    }
    
    public void SortByAlpha()
    {
        // ColorBlock is a struct copied from the Alphabetical button, so its other colors act as
        // the template for all three buttons. The selected button becomes white and the others
        // become clear.
        var colors = sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = Color.white;
        sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors = colors;
        colors.normalColor = Color.clear;
        colors.highlightedColor = Color.clear;
        sortMenu.transform.FindChild("AttackButton").GetComponent<Button>().colors = colors;
        sortMenu.transform.FindChild("DefenseButton").GetComponent<Button>().colors = colors;

        // OnChange fires only when the order differs. The menu toggles either way, so picking the
        // same order still closes it.
        if (sortOrder != TSortOrder.Alpha)
        {
            sortOrder = TSortOrder.Alpha;
            TriggerChange();
        }

        ToggleSortMenuOpen();
    }

    public void SortByAttack()
    {
        var colors = sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = Color.white; ;
        // The Alphabetical button's block is the template here too. The Attack button gets white,
        // and the others get clear.
        sortMenu.transform.FindChild("AttackButton").GetComponent<Button>().colors = colors;
        colors.normalColor = Color.clear;
        colors.highlightedColor = Color.clear;
        sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors = colors;
        sortMenu.transform.FindChild("DefenseButton").GetComponent<Button>().colors = colors;

        if (sortOrder != TSortOrder.Attack)
        {
            sortOrder = TSortOrder.Attack;
            TriggerChange();
        }

        ToggleSortMenuOpen();
    }

    public void SortByDefense()
    {
        var colors = sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = Color.white;
        // The Defense button gets white, and the Alphabetical and Attack buttons get clear.
        sortMenu.transform.FindChild("DefenseButton").GetComponent<Button>().colors = colors;
        colors.normalColor = Color.clear;
        colors.highlightedColor = Color.clear;
        sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors = colors;
        sortMenu.transform.FindChild("AttackButton").GetComponent<Button>().colors = colors;

        if (sortOrder != TSortOrder.Defense)
        {
            sortOrder = TSortOrder.Defense;
            TriggerChange();
        }

        ToggleSortMenuOpen();
    }

    public void SearchCards()
    {
        string searchInput = searchInputField.GetComponent<InputField>().text;

        // Compares with the last text sent to listeners, so an unchanged search fires nothing.
        if (searchText != searchInput)
        {
            searchText = searchInput;
            TriggerChange();
        }
    }

    public void ResetSearchAndSort()
    {
        // Returns early before Awake has found the input field.
        if (searchInputField == null) return;

        searchInputField.GetComponent<InputField>().text = string.Empty;

        var colors = sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors;
        // Only the normal color is set, to transparent white. The other button colors and
        // sortOrder are left as they are.
        colors.normalColor = new Color(1, 1, 1, 0);
        sortMenu.transform.FindChild("AlphabeticalButton").GetComponent<Button>().colors = colors;
        colors = sortMenu.transform.FindChild("AttackButton").GetComponent<Button>().colors;
        colors.normalColor = new Color(1, 1, 1, 0);
        sortMenu.transform.FindChild("AttackButton").GetComponent<Button>().colors = colors;
        colors = sortMenu.transform.FindChild("DefenseButton").GetComponent<Button>().colors;
        colors.normalColor = new Color(1, 1, 1, 0);
        sortMenu.transform.FindChild("DefenseButton").GetComponent<Button>().colors = colors;
    }
}
