/*
 * Builds a panel of how a card's health changes from the given level up to its max level. It reads
 * health for each level, merges consecutive equal values into steps, and shows at most four. The
 * first step is shown as an absolute value and later ones as signed differences. Steps above the
 * current level are greyed with a lock.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HealthProgressionView : MonoBehaviour {

    public void showHealthProgressionForCard(int cardID, int level)
    {
        LanviMex.Data.Card card = Managers.Card.GetCardByID(cardID);
        List<int> healths = new List<int>();
        for (int i = level; i <= card.maxLevel; i++)
        {
            healths.Add(Managers.Card.GetCardStats(cardID, i).Health);
        }

        // Merges consecutive equal healths; startLevels records where each new value begins.
        // Example: from level 3 with healths 100, 100, 120, the value 120 is recorded as starting
        // at 2 + 3 = 5.
        List<int> groupedHealths = new List<int>();
        List<int> startLevels = new List<int>();
        for (int i = 0; i < healths.Count; i++)
        {
            if (i == 0)
            {
                groupedHealths.Add(healths[i]);
                startLevels.Add(i + 1);
            }
            else
            {
                if(groupedHealths[groupedHealths.Count - 1] != healths[i])
                {
                    groupedHealths.Add(healths[i]);
                    startLevels.Add(i + level);
                }
            }
        }

        // The panel has only four rows, so further steps are dropped. All rows are hidden first so
        // rows from an earlier call do not linger.
        int count = Mathf.Min(groupedHealths.Count, 4);
        Transform panel = transform.FindChild("Panel");
        panel.gameObject.SetActive(count > 0);
        panel.FindChild("Health1").gameObject.SetActive(false);
        panel.FindChild("Health2").gameObject.SetActive(false);
        panel.FindChild("Health3").gameObject.SetActive(false);
        panel.FindChild("Health4").gameObject.SetActive(false);

        for(int i = 1; i <= count; i++)
        {
            Transform trans = panel.FindChild("Health" + i);
            trans.gameObject.SetActive(true);

            string text = string.Empty;
            if (i == 1)
            {
                text = "" + groupedHealths[i - 1];
            }
            else
            {
                int healthDif = groupedHealths[i - 1] - groupedHealths[i - 2];
                // Negative differences already carry a minus sign; only positive ones get a plus.
                text = (healthDif > 0) ? "+" + healthDif : "" + healthDif;
            }

            if (level >= startLevels[i - 1])
            {
                trans.FindChild("Text").GetComponent<Text>().text = text;
                trans.FindChild("Text").GetComponent<Text>().color = new Color(0, 0, 0, 1);
                trans.FindChild("Lock").gameObject.SetActive(false);
            }
            else
            {
                trans.FindChild("Text").GetComponent<Text>().text = text + " (lvl. " + startLevels[i - 1] + ")";
                trans.FindChild("Text").GetComponent<Text>().color = new Color(0.5f, 0.5f, 0.5f, 1);
                trans.FindChild("Lock").gameObject.SetActive(true);
            }
        }

        // Height is 20 plus 40 per shown row, so zero steps gives 20.
        GetComponent<RectTransform>().sizeDelta = new Vector3(GetComponent<RectTransform>().sizeDelta.x, 20 + 40 * count);
    }
}
