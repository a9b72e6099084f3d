/*
 * Shows one event's banner in a popup. Init hands the event data to the banner view, and each time
 * the popup is shown an analytics navigation event is sent naming that event.
 */
using UnityEngine;
using System.Collections;

public class EventInterstitialPopup : Popup {
  public EventBannerView EventDetails;

  public EventInterstitialPopup Init(ServiceEventData eventData) {
    base.Init();
    EventDetails.initialize(eventData);
    return this;
  }

  public override void OnShow() {
    base.OnShow();
    trackNavAction("navigate");
  }

  IEnumerator downloadImage(SpriteRenderer image, string url, System.Action callback = null) {
    Texture2D texture = new Texture2D (1, 1);
    WWW www = new WWW (url);
    yield return www;
    www.LoadImageIntoTexture (texture);
    Sprite sprite = Sprite.Create(texture,new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f,0.5f));
    image.sprite = sprite;
    image.color = Color.white;
    if (callback != null) {
      callback ();
    }
  }

  void trackNavAction(string actionStr) {
    // Reads the event ID from the banner's model, so Init must have run before OnShow sends this.
    Managers.Analytics.SendBasicEvent ("nav_actions", new System.Collections.Generic.Dictionary<string, object> {
      { "nav_element_name", "news_popup" },
      {"sub_nav_element_name", EventDetails.model.EventID.ToString()},
      {"result", actionStr}
    });
  }
}
