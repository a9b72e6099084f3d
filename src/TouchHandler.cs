/*
 * Turns the first touch, or the left mouse button when there is no touch, into a position and
 * phase each frame and tracks one selected object per touch. On Began the object is picked by a UI
 * or physics raycast and must be tagged "Touchable". On Moved the frame's drag becomes a
 * world-space delta at that object's depth. On Ended the touch is classified and the selection
 * cleared, and other scripts read the results through the read-only properties.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class TouchHandler : MonoBehaviour
{
	public bool useEventSystem = false;

	public enum TouchGesture{
		none,
		tap
	}

	const float TAP_GESTURE_POS_DELTA_THRESHOLD = 0.1f;
	const float TAP_GESTURE_DURATION_THRESHOLD = 0.15f;
	
	private GameObject _selectedGameObject;
	private Vector3 lastTouchPos;
	private Vector3 _touchPos;
	private TouchPhase _touchPhase;
	private Vector3 _touchDelta;
	private Vector3 touchStartPos;
	private float touchStartTime;
	private TouchGesture _gesture;
	
	public GameObject selectedGameObject {
		get {
			return _selectedGameObject;
		}
	}
	public Vector3 touchPos {
		get {
			return _touchPos;
		}
	}
	public TouchPhase touchPhase {
		get {
			return _touchPhase;
		}
	}
	public Vector3 touchDelta {
		get {
			return _touchDelta;
		}
	}
	public TouchGesture gesture {
		get {
			return _gesture;
		}
	}
	
	void Awake ()
	{
		_selectedGameObject = null;
		lastTouchPos = new Vector3 ();
		_touchPos = new Vector3 ();
		_touchPhase = TouchPhase.Ended;
		_touchDelta = new Vector3 ();
		touchStartPos = new Vector3 ();
		touchStartTime = 0;
	}

	void Update ()
	{
		// get touch or simulate touch with mouse
		lastTouchPos = _touchPos;
		if (Input.touchCount > 0) {
			_touchPos = Input.touches [0].position;
			_touchPhase = Input.touches [0].phase;
		} else {
			_touchPos = Input.mousePosition;
			if (Input.GetMouseButtonDown (0)) {
				_touchPhase = TouchPhase.Began;
			} else if (Input.GetMouseButtonUp (0)) {
				_touchPhase = TouchPhase.Ended;
			} else if (_touchPos != lastTouchPos) {
				// Mouse movement without a held button also yields Moved, but with nothing
				// selected no delta is computed.
				_touchPhase = TouchPhase.Moved;
			} else {
				_touchPhase = TouchPhase.Stationary;
			}
		}
		
		
		// detect action
		if (_touchPhase == TouchPhase.Began) {
			touchStartPos = _touchPos;
			touchStartTime = Time.time;
				
			if(useEventSystem){
				
				bool uiElementhit;

				if(Input.touchCount > 0)
					uiElementhit = EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
				else
					uiElementhit = EventSystem.current.IsPointerOverGameObject();

				if(uiElementhit)
				{
					List<RaycastResult> results = new List<RaycastResult>();
					PointerEventData pointer = new PointerEventData(EventSystem.current);
					pointer.position = _touchPos;
					EventSystem.current.RaycastAll(pointer,results);
					// Hits are taken in the order RaycastAll returns them; the first that is, or
					// lies under, a "Touchable" object selects that object.
					for(int i=0; i<results.Count; i++){
						GameObject obj = getTouchableRootGameObject(results[i].gameObject);
						if(obj != null){
							_selectedGameObject = obj;
							break;
						}
					}
				}
			}
			else{
				Ray ray = Camera.main.ScreenPointToRay (_touchPos);
				RaycastHit info;
				if (Physics.Raycast (ray, out info)) {
					// The hit object itself must carry the tag here; unlike the UI path, parents
					// are not searched.
					GameObject[] touchables = GameObject.FindGameObjectsWithTag("Touchable");
					
					if (touchables.Contains (info.transform.gameObject)) {
						_selectedGameObject = info.transform.gameObject;
					}
				}
			}
		} else if (_touchPhase == TouchPhase.Moved) {
			if (_selectedGameObject != null) {
				// Distance from the camera to the object's plane, e.g. camera z -10, local z 2,
				// parent scale z 1 gives 12; the selected object must have a parent.
				float zTarget = -Camera.main.transform.position.z + _selectedGameObject.transform.localPosition.z * _selectedGameObject.transform.parent.transform.localScale.z;
				Vector3 curPos = Camera.main.ScreenToWorldPoint (new Vector3 (_touchPos.x, _touchPos.y, zTarget));
				Vector3 lastPos = Camera.main.ScreenToWorldPoint (new Vector3 (lastTouchPos.x, lastTouchPos.y, zTarget));
				// Unchanged in frames without a selected moving touch, so it keeps the last drag
				// delta.
				_touchDelta = curPos - lastPos;
			}
		} else if (_touchPhase == TouchPhase.Ended) {
			// Must run before the selection is cleared, since a null selection yields none; the
			// result stays until the next Ended.
			_gesture = getGestureForLastTouch();
			_selectedGameObject = null;
		}
	}
	
	private TouchGesture getGestureForLastTouch(){
		if(_selectedGameObject == null){
			return TouchGesture.none;
		}
		
		float zTarget = -Camera.main.transform.position.z + _selectedGameObject.transform.localPosition.z * _selectedGameObject.transform.parent.transform.localScale.z;
		Vector3 startPos = Camera.main.ScreenToWorldPoint (new Vector3 (touchStartPos.x, touchStartPos.y, zTarget));
		Vector3 endPos = Camera.main.ScreenToWorldPoint (new Vector3 (_touchPos.x, _touchPos.y, zTarget));
		Vector3 delta = endPos - startPos;
		
		float secondsBetweenLastTouch = Time.time - touchStartTime;
		
		// Within 0.15 s and at most 0.1 world units at the object's depth.
		if(secondsBetweenLastTouch <= TAP_GESTURE_DURATION_THRESHOLD && delta.magnitude <= TAP_GESTURE_POS_DELTA_THRESHOLD){
			return TouchGesture.tap;
		}else{
			return TouchGesture.none;
		}
	}
	
	private GameObject getTouchableRootGameObject(GameObject obj){
		GameObject result = null;
		bool done = false;
		GameObject next = obj;
		while(!done){
			if(next.tag == "Touchable"){
				result = next;
				done = true;
			}else if(next.transform.parent == null){
				done = true;
			}else{
				next = next.transform.parent.gameObject;
			}
		}
		// Null when neither obj nor any ancestor is tagged "Touchable".
		return result;
	}
}
