/*
 * Routes global FingerGestures tap, drag and swipe events to callbacks registered per GameObject.
 * The first registration call runs Init, which creates the lookup tables and subscribes to the
 * global events. Tap, drag begin and swipe cast a ray from the finger position to find the hit
 * GameObject and call its callback. Drag begin also stores that object, so drag move and drag end
 * go to it without another raycast until drag end clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public static class FingerGesturesHelper
{
    /// <summary>
    /// Makes Init subscribe to the global events only once. A second subscription would fire each
    /// callback twice.
    /// </summary>
    static bool didInit = false;
    static Dictionary<GameObject, FingerGestures.TapEventHandler> OnTapObjects;
    static Dictionary<GameObject, FingerGestures.DragBeginEventHandler> OnDragBeginObjects;
    static Dictionary<GameObject, FingerGestures.DragMoveEventHandler> OnDragMoveObjects;
    static Dictionary<GameObject, FingerGestures.DragEndEventHandler> OnDragEndObjects;
    static Dictionary<GameObject, FingerGestures.SwipeEventHandler> OnSwipeObjects;

    /// <summary>
    /// Object hit at drag begin, which gets the move and end events. It is set even when that
    /// object has no drag callbacks.
    /// </summary>
    static GameObject draggedObject;
    static float dragDistance;
    static Camera dragCamera;
    static Vector2 lastDragPos;

    static void Init()
    {
        if (didInit)
            return;

        OnTapObjects        = new Dictionary<GameObject, FingerGestures.TapEventHandler>();
        OnDragBeginObjects  = new Dictionary<GameObject, FingerGestures.DragBeginEventHandler>();
        OnDragMoveObjects   = new Dictionary<GameObject, FingerGestures.DragMoveEventHandler>();
        OnDragEndObjects    = new Dictionary<GameObject, FingerGestures.DragEndEventHandler>();
        OnSwipeObjects      = new Dictionary<GameObject, FingerGestures.SwipeEventHandler>();

        FingerGestures.OnTap += OnTap;
        FingerGestures.OnDragBegin += OnDragBegin;
        FingerGestures.OnDragMove += OnDragMove;
        FingerGestures.OnDragEnd += OnDragEnd;
        FingerGestures.OnSwipe += OnSwipe;

        didInit = true;
    }

    /// <summary>
    /// Tries the cameras in descending local z order and returns the first raycast hit and the
    /// camera that made it. With cameras at z -10 and 0, the camera at 0 is tried first.
    /// </summary>
    static bool ObjectHit(Vector2 fingerPos, out RaycastHit hit, out Camera camera)
    {
        int i = 0;
        var cameras = Camera.allCameras.ToList();
        cameras.Sort(delegate (Camera a, Camera b)
        {
            return a.transform.localPosition.z.CompareTo(b.transform.localPosition.z);
        });
        cameras.Reverse();

        do
        {
            camera = cameras[i];

            var ray = camera.ScreenPointToRay(fingerPos);
            // The ray has no length limit. Any collider along it, registered or not, counts as the
            // hit and ends the search.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                return true;
            i++;

        } while (i < cameras.Count);

        return false;
    }

    static Vector3 HitToLocalPos(RaycastHit hit)
    {
        return hit.collider.gameObject.transform.InverseTransformPoint(hit.point);
    }

    static Vector2 ScreenToLocalPos(Vector2 screenPos, float distance, Transform obj, Camera camera)
    {
        var pos = camera.ScreenPointToRay(screenPos).GetPoint(distance);
        var localPos = obj.InverseTransformPoint(pos);
        return new Vector2(localPos.x, localPos.y);
    }

    static void OnTap(Vector2 fingerPos)
    {
        RaycastHit hit; Camera camera;
        if (!ObjectHit(fingerPos, out hit, out camera))
            return;

        GameObject hitObject = hit.collider.gameObject;
        FingerGestures.TapEventHandler handler;
        // Only the first collider hit is checked. If its GameObject has no tap callback, the tap
        // is dropped and is not passed to objects behind it.
        if (hitObject != null && OnTapObjects.TryGetValue(hitObject, out handler))
            handler(fingerPos);
    }

    static void OnDragBegin(Vector2 fingerPos, Vector2 startPos)
    {
        RaycastHit hit; Camera camera;
        if (!ObjectHit(fingerPos, out hit, out camera))
            return;

        GameObject hitObject = hit.collider.gameObject;
        draggedObject = hitObject;
        FingerGestures.DragBeginEventHandler handler;
        if (hitObject != null && OnDragBeginObjects.TryGetValue(hitObject, out handler))
            handler(fingerPos, startPos);
    }

    /// <summary>
    /// Uses the object stored at drag begin instead of raycasting, so the drag stays with it after
    /// the finger leaves its collider.
    /// </summary>
    static void OnDragMove(Vector2 fingerPos, Vector2 delta)
    {
        GameObject obj = draggedObject;
        FingerGestures.DragMoveEventHandler handler;
        if (obj != null && OnDragMoveObjects.TryGetValue(obj, out handler))
            handler(fingerPos, delta);
    }

    static void OnDragEnd(Vector2 fingerPos)
    {
        GameObject obj = draggedObject;
        FingerGestures.DragEndEventHandler handler;
        if (obj != null && OnDragEndObjects.TryGetValue(obj, out handler))
            handler(fingerPos);

        draggedObject = null;
    }

    static void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
    {
        RaycastHit hit; Camera camera;
        // Swipes are matched by where the finger started, not where it ended.
        if (!ObjectHit(startPos, out hit, out camera))
            return;

        GameObject hitObject = hit.collider.gameObject;
        FingerGestures.SwipeEventHandler handler;
        if (hitObject != null && OnSwipeObjects.TryGetValue(hitObject, out handler))
            handler(startPos, direction, velocity);
    }

    /// <summary>
    /// Registers the tap handler for obj, or removes it when the callback is null. Dictionary.Add
    /// throws if obj already has a handler, so remove the old one before registering a new one.
    /// </summary>
    public static void OnObjectTap(GameObject obj, FingerGestures.TapEventHandler callback)
    {
        Init();
        if (callback == null)
            OnTapObjects.Remove(obj);
        else
            OnTapObjects.Add(obj, callback);
    }

    /// <summary>
    /// Each of the three handlers is set or removed on its own, so passing null for onMove drops
    /// only the move handler. Adding a handler for a phase that already has one throws.
    /// </summary>
    public static void OnObjectDrag(GameObject obj, FingerGestures.DragBeginEventHandler onBegin, FingerGestures.DragMoveEventHandler onMove, FingerGestures.DragEndEventHandler onEnd)
    {
        Init();
        if (onBegin == null)
            OnDragBeginObjects.Remove(obj);
        else
            OnDragBeginObjects.Add(obj, onBegin);

        if (onMove == null)
            OnDragMoveObjects.Remove(obj);
        else
            OnDragMoveObjects.Add(obj, onMove);

        if (onEnd == null)
            OnDragEndObjects.Remove(obj);
        else
            OnDragEndObjects.Add(obj, onEnd);
    }

    public static void OnObjectSwipe(GameObject obj, FingerGestures.SwipeEventHandler callback)
    {
        Init();
        if (callback == null)
            OnSwipeObjects.Remove(obj);
        else
            OnSwipeObjects.Add(obj, callback);
    }
}
