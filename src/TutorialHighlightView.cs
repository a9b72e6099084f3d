/*
 * Marks a scene object as the focus of a tutorial step. It lifts the object onto the "Tutorial"
 * layers, sizes its own BoxCollider to cover it, and turns taps or drags on that collider into
 * tutorial events. The overload of Init that takes a target records the original layer, sorting
 * layer and z depths, which OnDestroy restores, and must run before the target-less overload.
 * While dragging, Update keeps the target under the collider. OnDragEnd fires the drag event when
 * the target lands inside the destination highlight's collider, and otherwise tweens the target
 * back.
 */
using System;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

[RequireComponent (typeof (BoxCollider))]
public class TutorialHighlightView : MonoBehaviour
{
	public GameObject Arrow;

	private int TargetLayer;
	private string TargetSortingLayer;
	private GameObject _target;
	private string _onTapEvent;
	private string _onDragEvent;
	private string _dragTarget;
	private bool isDragging;
	private bool isAutoMovingTarget;
	private Vector3 targetInitialPos;
	private Vector3 targetInitialScale;
	private BoxCollider dragTargetCollider; // 드래그 후 타겟위치로 드랍되었을 때를 검출하기 위한 타겟의 BoxCollider 캐시

	/// <summary>
	/// Depths captured in Init keep the highlight and the target on their own z planes when they
	/// are repositioned.
	/// </summary>
	private float highlightPosZ;
	private float targetPosZ;

	public string TargetName
	{
		get;
		private set;
	}

	public GameObject Target
	{
		get
		{
			return _target;
		}
	}

	public void Init(GameObject target, Transform tutorialContainer, string OnTapEvent = null, string OnDragEvent = null, string DragTarget = null, int order = 0, bool show = true)
	{
		_target = target;
		this.TargetName = target.name;
		this.TargetLayer = target.layer;
		this.TargetSortingLayer = ScreenUtil.GetSortingLayer(target, "Default");
        this.transform.SetParent(tutorialContainer, false);

		this.highlightPosZ = this.transform.position.z;
		this.targetPosZ = _target.transform.position.z;
		
		this.Init(OnTapEvent, OnDragEvent, DragTarget, order, show);
	}

	public void Init(string OnTapEvent = null, string OnDragEvent = null, string DragTarget = null, int order = 0, bool show = true)
	{
		if (show)
		{
			ScreenUtil.SetLayer (_target, "Tutorial", true);
			// Orders 1 to 6 choose numbered layers, so order 3 gives "Tutorial3". Order 0 or 7 and
			// above falls back to plain "Tutorial".
			ScreenUtil.SetSortingLayer(_target, "Tutorial" + ( order > 0 && order < 7 ? order.ToString() : "" ), true);
		}

		_onTapEvent = OnTapEvent;
		_onDragEvent = OnDragEvent;
		_dragTarget = DragTarget;
		isDragging = false;
		isAutoMovingTarget = false;
		// The home position and scale recorded here are what a failed drop returns the target to.
		targetInitialPos = _target.transform.localPosition;
		targetInitialScale = _target.transform.localScale;
		// The collider only takes input when there is a tap or drag event, and dragging is only
		// enabled for a drag event.
		this.GetComponent<BoxCollider> ().enabled = _onTapEvent != null || _onDragEvent != null;
		this.GetComponent<tk2dUIDragItem> ().enabled = !(_onDragEvent == null);

		if (DragTarget != null) {
			// 드래그 타겟이 지정되어 있는 경우 타겟을 찾아서 BoxCollider 캐시해둔다.
			foreach (TutorialHighlightView tutorialView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)) ) {
				// The first highlight whose target name matches becomes the drop zone; its
				// collider is enabled so OnDragEnd can test against its bounds.
				if (tutorialView.TargetName == DragTarget) {
					tutorialView.GetComponent<BoxCollider>().enabled = true;
					dragTargetCollider = tutorialView.GetComponent<BoxCollider>();
					break;
				}
			}
		}
		else {
			dragTargetCollider = null;
		}

		// The arrow stays hidden until ShowArrow is called.
		this.Arrow.gameObject.SetActive(false);
		this.UpdateCollider();
	}

	void OnDestroy()
	{
		if (_target != null)
		{
			ScreenUtil.SetLayer (_target, this.TargetLayer, true);
			ScreenUtil.SetSortingLayer(_target, this.TargetSortingLayer, true);
		}
	}

	void Update()
	{
		if (_target == null)
		{
			return;
		}

		if (isDragging)
		{
			// The target's x and y follow the dragged collider's centre. The next line pins z to
			// the depth recorded in Init, which also covers a targetPosZ of zero.
			Vector3 normal = new Vector3(0.0f, 0.0f, this.targetPosZ);
			_target.transform.position = Vector3.ProjectOnPlane(this.GetComponent<BoxCollider> ().bounds.center, normal);
			_target.transform.position = new Vector3 (_target.transform.position.x, _target.transform.position.y, this.targetPosZ);
		}
	}

	public void OnClick()
	{
		// Taps are ignored while the target is still sliding back from a missed drop.
		if (isAutoMovingTarget)
		{
			return;
		}

		if (_onTapEvent != null)
		{
            Managers.Tutorial.EventTriggered(_onTapEvent);
		}
	}

	public void OnDown(tk2dUIItem uiItem)
	{
		if (_target == null)
		{
			return;
		}

		// Presses are forwarded to the target's own UI item, unless the target has its own drag
		// item, so a button under the highlight still shows its pressed state.
		if (_target.GetComponentInChildren<tk2dUIItem>() != null && _target.GetComponentInChildren<tk2dUIDragItem>() == null)
		{
			_target.GetComponentInChildren<tk2dUIItem>().Press(uiItem.Touch);
		}

		if (this.GetComponent<tk2dUIDragItem>().enabled && !isAutoMovingTarget)
		{
			// The target is enlarged by 1.25 for the duration of the drag.
			_target.transform.localScale = targetInitialScale * 1.25f;
			isDragging = true;
		}
	}

	public void OnUp(tk2dUIItem uiItem)
	{
		if (_target == null)
		{
			return;
		}

		// Releases during a drag are left to OnDragEnd.
		if (isDragging)
		{
			return;
		}

		if (_target.GetComponentInChildren<tk2dUIItem>() != null && _target.GetComponentInChildren<tk2dUIDragItem>() == null)
		{
			_target.GetComponentInChildren<tk2dUIItem>().Exit();
			_target.GetComponentInChildren<tk2dUIItem>().Release();
		}
	}

	public void OnDragEnd()
	{
		if (_target == null)
		{
			return;
		}

		if (this.GetComponent<tk2dUIDragItem>().enabled && !isAutoMovingTarget)
		{
			isDragging = false;

			Bounds slotBounds = dragTargetCollider.bounds;
			// The drop point takes the target's x and y with the destination's z, so only overlap
			// in the plane counts.
			if (slotBounds.Contains ( new Vector3(_target.transform.position.x, _target.transform.position.y, dragTargetCollider.transform.position.z) ))
			{
				_target.transform.localScale = targetInitialScale;
				if (_onDragEvent != null)
				{
                	Managers.Tutorial.EventTriggered(_onDragEvent);
				}
			}
			else
			{
				isAutoMovingTarget = true;

				// Other tweens on the target are killed so they cannot fight the move back.
				Go.killAllTweensWithTarget(_target.transform);
				GoTween animMoveBack = new GoTween(_target.transform, 0.25f, new GoTweenConfig ()
				                                   .localPosition(targetInitialPos, false)
				                                   .setEaseType(GoEaseType.QuadInOut));
				animMoveBack.setOnCompleteHandler((AbstractGoTween a) => {
					isAutoMovingTarget = false;
					_target.transform.localScale = targetInitialScale;
					// The collider is refitted once the target is home again.
					this.UpdateCollider();
				});
				Go.addTween(animMoveBack);
			}
		}
	}

	public void UpdateCollider()
	{
		BoxCollider collider = this.GetComponent<BoxCollider> ();
		// GetComponentInChildren also checks the target itself.
		if (_target.GetComponentInChildren<BoxCollider> () != null)
		{
			Vector3 normal = new Vector3(0.0f, 0.0f, this.highlightPosZ);
			// Centres the highlight on the target collider's world centre at its own z, and copies
			// that collider's world size.
			this.transform.position = Vector3.ProjectOnPlane(_target.GetComponentInChildren<BoxCollider> ().bounds.center, normal);
			this.transform.position = new Vector3 (this.transform.position.x, this.transform.position.y, this.highlightPosZ);
			collider.center = Vector3.zero;
			collider.size = _target.GetComponentInChildren<BoxCollider> ().bounds.size;
		}
		else
		{
			// With no collider on the target, the highlight collapses to zero size at the
			// container's origin.
			this.transform.localPosition = Vector3.zero;
			collider.center = Vector3.zero;
			collider.size = Vector3.zero;
		}
	}

	public void ShowArrow(string position, float offsetX, float offsetY)
	{
		this.UpdateCollider();
		
		BoxCollider collider = this.GetComponent<BoxCollider> ();
		float posX = collider.center.x;
		float posY = collider.center.y;
		// The arrow sits 0.01 lower in z than the collider centre.
		float posZ = collider.center.z - 0.01f;
		
		// For "top" with a collider height of 2, the arrow goes 1 above centre with no rotation.
		// An unrecognised position leaves it at the centre with its previous rotation.
		switch(position)
		{
		case "top":
			posY += collider.size.y * 0.5f;
			this.Arrow.transform.localEulerAngles = new Vector3(0, 0, 0);
			break;
		case "bottom":
			posY -= collider.size.y * 0.5f;
			this.Arrow.transform.localEulerAngles = new Vector3(0, 0, 180);
			break;
		case "left":
			posX -= collider.size.x * 0.5f;
			this.Arrow.transform.localEulerAngles = new Vector3(0, 0, 90);
			break;
		case "right":
			posX += collider.size.x * 0.5f;
			this.Arrow.transform.localEulerAngles = new Vector3(0, 0, -90);
			break;
		}
		
		posX += offsetX;
		posY += offsetY;
		
		this.Arrow.transform.localPosition = new Vector3(posX, posY, posZ);
		this.Arrow.gameObject.SetActive(true);
	}
	
	public void HideArrow()
	{
		this.Arrow.gameObject.SetActive(false);
	}
}
