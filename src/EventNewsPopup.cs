/*
 * Lists the player's unlocked news events as tappable banners in a scrollable layout and shows the
 * selected one in a detail view. RefreshEvents runs from Init and again on every OnShow. It
 * destroys the old banners, rebuilds them from events that have not yet ended, resizes the scroll
 * content and selects the first banner. Tapping a banner selects it through showEventDetails. Each
 * show also sends an analytics event listing the displayed event IDs.
 */
using Prime31;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameTime = DorvaDex.AbstractManagers.GameTime;

public class EventNewsPopup : Popup {
  public tk2dUIScrollableArea Scroller;
  public tk2dUILayoutContainerSizer Container;
  public GameObject BannerTemplate;

  public EventBannerView SelectedEventDetails;

  private System.Action<int> _OnGoToEvent;
  private System.Action<int> _OnGoToShop;

  private List<ServiceEventData> newsItems;
  private List<EventBannerView> eventViews;

  public EventNewsPopup Init() {
    base.Init();
    RefreshEvents();
    return this;
  }

  void RefreshEvents() {
    // Old banners are taken out of the layout and destroyed, so each refresh starts from an empty
    // container.
    if (eventViews != null) {
      foreach (EventBannerView view in eventViews) {
        Container.RemoveLayout(view.GetComponent<tk2dUILayout>());
        Destroy(view.gameObject);
      }
      eventViews.Clear();
    }

    eventViews = new List<EventBannerView>();

    newsItems = Managers.Events.GetUnlockedNewsEvents();
    // Drops ended events and sorts by priority, then by ID. For example, priority 1 with ID 42
    // gives 10042, which sorts before priority 2 with ID 5 (20005). This order holds only while
    // IDs stay under 10000.
    newsItems = newsItems.Where(x => x.EndTime > GameTime.seconds).OrderBy(x => (x.Priority * 10000) + x.EventID).ToList();

    foreach (ServiceEventData item in newsItems) {
      EventBannerView view = Instantiate(BannerTemplate).GetComponent<EventBannerView>();
      view.initialize(item);
      view.SetOnTap((EventBannerView eventView) => { showEventDetails(eventView.model.EventID); });
      view.gameObject.name = "EventView" + item.EventID;
      Container.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
      eventViews.Add(view);
    }

    // The scroll length follows the container's new inner height, and the content's y position is
    // reset to 0.
    Scroller.ContentLength = Container.GetInnerSize().y;
    Container.transform.localPosition = new Vector3(Container.transform.localPosition.x, 0, Container.transform.localPosition.z);

    if (eventViews.Count > 0) {
      showEventDetails(eventViews[0].model.EventID);
    }
  }

  public override void OnShow() {
    base.OnShow();
    RefreshEvents();
    trackNavAction("navigate");
  }

  public void SetOnGoToEvent(System.Action<int> onGoToEvent) {
    _OnGoToEvent = onGoToEvent;
  }

  public void SetOnGoToShop(System.Action<int> onGoToShop) {
    _OnGoToShop = onGoToShop;
  }

  public void OnTapTop() {
  }

  IEnumerator downloadImage(SpriteRenderer image, string url, System.Action callback = null) {
    Texture2D texture = new Texture2D(1, 1);
    WWW www = new WWW(url);
    yield return www;
    www.LoadImageIntoTexture(texture);
    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    image.sprite = sprite;
    image.color = Color.white;
    if (callback != null) {
      callback();
    }
  }

  string getNavIdentifier() {
    List<string> navIds = new List<string>();
    // Joins the IDs in display order, for example "12,7".
    foreach (ServiceEventData row in newsItems) {
      navIds.Add(row.EventID.ToString());
    }

    return string.Join(",", navIds.ToArray());
  }

  void trackNavAction(string actionStr) {
    Managers.Analytics.SendBasicEvent("nav_actions", new System.Collections.Generic.Dictionary<string, object> {
      { "nav_element_name", "news_popup" },
      {"sub_nav_element_name", getNavIdentifier()},
      {"result", actionStr}
    });
  }

  void showEventDetails(int eventID) {
    // Marks only the matching banner as selected and loads its model into the detail view. An
    // unknown ID clears every selection and leaves the details unchanged.
    foreach (EventBannerView view in eventViews) {
      view.IsSelected = view.model.EventID == eventID;
      if (view.model.EventID == eventID) {
        SelectedEventDetails.initialize(view.model);
      }
    }
  }
}
