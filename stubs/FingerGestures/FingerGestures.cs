// Stand-in for FingerGestures: the global gesture events and their delegate types; no touch input here, so a test or the host raises them through the Raise methods.
using UnityEngine;

public static class FingerGestures
{
	[System.Flags]
	public enum SwipeDirection { None = 0, Right = 1, Left = 2, Up = 4, Down = 8 }

	public delegate void TapEventHandler(Vector2 fingerPos);
	public delegate void DragBeginEventHandler(Vector2 fingerPos, Vector2 startPos);
	public delegate void DragMoveEventHandler(Vector2 fingerPos, Vector2 delta);
	public delegate void DragEndEventHandler(Vector2 fingerPos);
	public delegate void SwipeEventHandler(Vector2 startPos, SwipeDirection direction, float velocity);

	public static event TapEventHandler OnTap;
	public static event DragBeginEventHandler OnDragBegin;
	public static event DragMoveEventHandler OnDragMove;
	public static event DragEndEventHandler OnDragEnd;
	public static event SwipeEventHandler OnSwipe;

	public static void RaiseTap(Vector2 fingerPos) { OnTap?.Invoke(fingerPos); }
	public static void RaiseDragBegin(Vector2 fingerPos, Vector2 startPos) { OnDragBegin?.Invoke(fingerPos, startPos); }
	public static void RaiseDragMove(Vector2 fingerPos, Vector2 delta) { OnDragMove?.Invoke(fingerPos, delta); }
	public static void RaiseDragEnd(Vector2 fingerPos) { OnDragEnd?.Invoke(fingerPos); }
	public static void RaiseSwipe(Vector2 startPos, SwipeDirection direction, float velocity) { OnSwipe?.Invoke(startPos, direction, velocity); }
}
