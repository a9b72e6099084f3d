/*
 * Fills a horizontal scroll area with card pool entries, one per card in the given list. SetItems
 * starts a coroutine that first destroys the previous entries. It then creates each new entry
 * hidden and waits for asset loading after every item. Only after the final load does it show all
 * entries, hide the Loading indicator and set the scroll length.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using static Managers;
using UnityEngine;

public class CardpoolItemList : MonoBehaviour
{
    
    public tk2dUIScrollableArea ScrollPane;
    public GameObject Loading;
    public GameObject CardpoolItemPrefab;
    public float ItemWidth = 1.62f;
    public float ItemSpacing = 0.2f;
    private List<CardpoolItem> items = new List<CardpoolItem>();
    
    public void SetItems(List<ServiceCardData> itemList, Dictionary<int, int> currentProgresses = null, Dictionary<int, int> maxProgresses = null)
    {
        StartCoroutine(SetItemsRoutine(itemList, currentProgresses, maxProgresses));
    }
    
    private IEnumerator SetItemsRoutine(List<ServiceCardData> itemList, Dictionary<int, int> currentProgresses = null, Dictionary<int, int> maxProgresses = null)
    {
		for(int i=0;i<items.Count;i++) Destroy(items[i].gameObject);
		items.Clear();
		Loading.SetActive(true);

        // Progress bars appear only when both dictionaries are given, and each must then hold an
        // entry for every CardID in the list.
        bool showProgress = currentProgresses != null && maxProgresses != null;
         
        float itemPosX = ItemSpacing + ItemWidth * 0.5f;
        for(int i=0;i<itemList.Count;i++)
        {
            int progress = showProgress ? currentProgresses[itemList[i].CardID] : 0;
            int maxProgress = showProgress ? maxProgresses[itemList[i].CardID] : 0;

            CardpoolItem item = Instantiate(CardpoolItemPrefab).GetComponent<CardpoolItem>();
            item.initialize(itemList[i], progress, maxProgress, showProgress);
            item.transform.SetParent(this.gameObject.transform, false);

            // Items are centred in slots of ItemWidth separated by ItemSpacing: with the defaults,
            // item 0 sits at 0.81 and item 1 at 0.2 + 1.62 × 1.5 = 2.63.
            itemPosX = ItemSpacing * i + ItemWidth * (i + 0.5f);
            item.transform.localPosition = new Vector3(itemPosX, 0f, 0f);
            items.Add(item);
            item.gameObject.SetActive(false);

            yield return StartCoroutine(Assets.WaitForLoading());
        }
        yield return StartCoroutine(Assets.WaitForLoading());
        items.ForEach(x=>x.gameObject.SetActive(true));
        Loading.SetActive(false);
        // Content length covers all item widths plus the gaps between them, so three items give 3
        // × 1.62 + 2 × 0.2 = 5.26.
        ScrollPane.ContentLength = itemList.Count * ItemWidth + (itemList.Count-1) * ItemSpacing;
    }
}
