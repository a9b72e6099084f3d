/*
 * Lists every achievement as a scrollable column of quest rows and can expand one main quest's
 * subquests inline. Init loads and sorts achievementList, builds the rows through
 * refreshQuestList, and may scroll to and highlight one row. ShowQuestDetails rebuilds the rows on
 * every call and inserts subquest rows after the main one. A tapped row goes through
 * HandleQuestAction, which usually hides the popup first and then shows a start dialog or calls
 * GoToQuest. Message listeners live only between OnAfterShow and OnHide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class QuestsPopup : Popup
{
    public tk2dUIScrollableArea QuestsScroller;
    public tk2dUILayoutContainerSizer QuestsContainer;
    public GameObject QuestPrefab;
    public GameObject SubQuestPrefab;

    // This needs to change if we change the size of the questview
    public float QuestViewHeight = 2.3f;
    private List<ServiceAchievementData> achievementList;

    /// <summary>
    /// ID whose subquests are expanded, or -1 when none. ShowQuestDetails toggles it.
    /// </summary>
    private int currentExpandedQuestID;

    public QuestsPopup Init(int highlightedQuestID = -1)
    {
        base.Init();
        
        currentExpandedQuestID = -1;

        // Set up the available quests
        achievementList = Managers.Achievement.GetAllAchievements();

        // Sorts by Order, then by ID, as long as IDs stay below 10000. For example, Order 1 with
        // ID 9999 gives 19999, which comes before Order 2 with ID 35 at 20035.
        achievementList = achievementList.OrderBy(x => x.Order * 10000 + x.ID).ToList();

        refreshQuestList(false);

        if (highlightedQuestID != -1)
        {
            HighlightQuest(highlightedQuestID);
        }
        
        // Always mark all achievements as seen
        Managers.Achievement.MarkSeenAllAchievements();
        
        Managers.Achievement.SetProgressCheckpointForAllAchievements();

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // These are added here and removed in OnHide, so tutorial and subquest messages reach the
        // popup only while it is shown.
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger<int>.AddListener("DISPLAY_MULTI_QUEST", ShowQuestDetails);

        if (Managers.Tutorial.IsActive)
            Managers.Tutorial.EventTriggered("questsOpened");
    }

    public override void OnHide()
    {
        base.OnHide();
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger<int>.RemoveListener("DISPLAY_MULTI_QUEST", ShowQuestDetails);
    }

    /// <summary>
    /// Scrolls so the first row with this ID sits at the top, clamped between 0 and content length
    /// minus visible length, then gives it the yellow frame. If no row matches, nothing changes.
    /// </summary>
    public void HighlightQuest(int questID)
    {
        foreach (tk2dUILayoutItem item in QuestsContainer.layoutItems)
        {
            if (item.gameObj.GetComponent<QuestView>().questID == questID)
            {
                // Rows are placed at negative y. A row at y = -4.6 with a 0.2 top margin needs an
                // offset of 4.4.
                float contentOffset = -item.gameObj.transform.localPosition.y - QuestsContainer.margin.y;
                float maxContentOffset = Mathf.Max(QuestsScroller.ContentLength - QuestsScroller.VisibleAreaLength, 0);
                contentOffset = Mathf.Min(Mathf.Max(contentOffset, 0), maxContentOffset);
                if (contentOffset > 0)
                {
                    Vector3 target = QuestsScroller.contentContainer.transform.localPosition;
                    target.y = contentOffset;
                    QuestsScroller.contentContainer.transform.localPosition = target;
                }

                item.gameObj.GetComponent<QuestView>().Frame.SetSprite("btn_yellow");
                break;
            }
        }
    }

    /// <summary>
    /// Only goToQuest is handled, and always with quest 1002.
    /// </summary>
    private void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "goToQuest":
                HandleQuestAction(1002);
                break;
        }
    }

    /// <summary>
    /// The rebuild at the start removes any expanded subquests. Tapping the expanded quest again
    /// therefore only needs the ID reset in the else branch.
    /// </summary>
    public void ShowQuestDetails(int questID)
    {
        refreshQuestList();

        if (questID != currentExpandedQuestID)
        {
            currentExpandedQuestID = questID;
            // Find the index of the main quest
            int mainIndex = achievementList.FindIndex(x => x.ID == currentExpandedQuestID);

            // Expand the sub quests
            int count = mainIndex + 1;
            List<ServiceAchievementData> subquestList = (achievementList[mainIndex].SubQuests);

            // sort list by quest status
            subquestList = subquestList.OrderBy(x => x.Status).ToList();

            // Load our subquests
            foreach (var subQuest in subquestList)
            {
                // Null entries are skipped without using an index, so the subquest rows stay
                // contiguous below the main row.
                if (subQuest != null) {
                    QuestView questView = Instantiate(SubQuestPrefab).GetComponent<QuestView>();
                    questView.initialize(subQuest);
                    questView.SubQuestIndicator.gameObject.SetActive(true);
                    questView.SubQuestIndicator.dimensions = new Vector2(29, count == mainIndex ? 75 : 175);
                    // For any subquest type except 13, this hides the popup and then shows its
                    // start dialog or goes to the quest. A type-13 subquest does nothing here,
                    // unlike in HandleQuestAction.
                    questView.SetOnShowInfo((int subQuestID) =>
                    {
                        var data = Managers.Achievement.GetAchievement(subQuestID);
                        if (data != null) {
                            if(data.Type != 13) {
                                setOnHide(delegate (Popup a) {
                                    if(Managers.Achievement.DisplayDialog(data.AchievementID, "start", data.GoToQuest)) {
                                        return;
                                    }
                                    GoToQuest(data.AchievementID);
                                });
                                Hide();
                            }
                        }
                    });

                    
                    QuestsContainer.AddLayoutAtIndex(questView.gameObject.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), count);
                    // The 0.3 x shift indents subquest rows from the main rows.
                    questView.transform.localPosition += new Vector3(.3f, 0, 0);
                    count++;
                }
            }

            // Update our content length
            QuestsScroller.ContentLength = QuestsContainer.GetInnerSize().y;

            // Scroll to this item
            float targetY = mainIndex * QuestViewHeight;

            // Make sure we don't overscroll the list if there aren't enough items
            float maxTargetY = Mathf.Max(QuestsScroller.ContentLength - QuestsScroller.VisibleAreaLength, 0);
            // For example, index 3 with height 2.3 targets 6.9. With content 20 and visible 10 the
            // cap is 10, so 6.9 is kept; a target of 0 starts no tween.
            targetY = Mathf.Min(Mathf.Max(targetY, 0), maxTargetY);

            // Scroll the list only if needed
            if (targetY > 0)
            {
                Vector3 target = QuestsScroller.contentContainer.transform.localPosition;
                target.y = targetY;
                Go.addTween(new GoTween(QuestsScroller.contentContainer.transform, 0.25f, new GoTweenConfig()
                    .localPosition(target, false)
                    .setEaseType(GoEaseType.SineInOut)
                ));
            }
        }
        else
        {
            // Collapse the sub quests
            currentExpandedQuestID = -1; // Explicitly make sure this value is set to collapsed
        }
    }

    /// <summary>
    /// Logs an error for an unknown ID. Types other than 13 wait for the popup to hide, then
    /// GoToQuest runs only if DisplayDialog returns false. Type 13 goes to the quest at once with
    /// the popup still open.
    /// </summary>
    public void HandleQuestAction(int questID)
    {
        ServiceAchievementData questData = Managers.Achievement.GetAchievement(questID);

        if (questData == null)
        {
            UnityEngine.Debug.LogError("Cannot find Quest ID=" + questID);
        }
        else
        {
            if(questData.Type != 13) {
                setOnHide(delegate (Popup a) {
                    if(Managers.Achievement.DisplayDialog(questData.AchievementID, "start", questData.GoToQuest)) {
                        return;
                    }
                    GoToQuest(questData.AchievementID);
                });
                Hide();
            } else {
                GoToQuest(questData.AchievementID);
            }
        }
    }

    /// <summary>
    /// Sends the quest navigation analytics event, then runs the quest's own GoToQuest.
    /// </summary>
    public void GoToQuest(int questID)
    {
        ServiceAchievementData questData = Managers.Achievement.GetAchievement(questID);
        trackNavAction(questID);
        questData.GoToQuest();
    }

    private void NavigateTo(TScreen nextScreen, Dictionary<string, string> screenParams = null)
    {
        Managers.Screen.NavigateTo(nextScreen, screenParams);
    }
    private void trackNavAction(int questID){
        Managers.Analytics.SendBasicEvent(
            "nav_actions",
            new Dictionary<string, object> {
                { "nav_element_name", "quest" },
                { "sub_nav_element_name", questID.ToString() },
                { "origin", "home_screen" }
            }
        );
    }

    /// <summary>
    /// Rebuilds one main row per achievement. Each row is named Quest plus its ID, is made
    /// highlightable during a tutorial, and sends its taps to HandleQuestAction. ContentLength is
    /// then reset so scrolling matches the new rows.
    /// </summary>
    private void refreshQuestList(bool showPreviousProgress = false)
    {
        QuestsContainer.Clear();
       
        foreach (ServiceAchievementData quest in achievementList)
        {
            QuestView questView = Instantiate(QuestPrefab).GetComponent<QuestView>();
            questView.initialize(quest, showPreviousProgress);
            questView.SetOnShowInfo((int questID) =>
            {
                HandleQuestAction(questID);
            });

            questView.gameObject.name = "Quest" + quest.ID;

            if (Managers.Tutorial.IsActive)
                Managers.Tutorial.SetHighlightable(questView.gameObject);

            QuestsContainer.AddLayout(questView.gameObject.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        QuestsScroller.ContentLength = QuestsContainer.GetInnerSize().y;
    }
}
