/*
 * Classifies a finished touch from its start point, end point and duration: a short, nearly
 * stationary touch is a tap; otherwise a fast enough touch becomes a swipe along its dominant axis
 * if it moved far enough on that axis, else unknown.
 */
using UnityEngine;

public class SimpleGestureDetector : MonoBehaviour
{
	public enum Gesture : int {

		tap = 0,
		swipeUp,
		swipeDown,
		swipeLeft,
		swipeRight,
		unknown
	};

	public static float TapMaxDuration = 0.25f;
	public static float TapMaxDistance = 8.0f;

	public static float SwipeThresholdVelocity = 300f;
	public static float HorizontalSwipeDistanceThreshold = 50f;
	public static float VerticalSwipeDistanceThreshold = 50f;

	const float TAP_MAX_DURATION = 0.25f;
	const float TAP_MAX_DISTANCE = 8.0f;

	const float SWIPE_THRESHOLD_VELOCITY = 300f;
	const float HORIZONTAL_SWIPE_THRESHOLD_DISTANCE = 50f;
	const float VERTICAL_SWIPE_THRESHOLD_DISTANCE = 50f;

	public static Gesture GetGesture(Vector2 startPos, Vector2 endPos, float duration){

		var gesture = Gesture.unknown;
		var dist = Vector2.Distance(endPos,startPos);
		// A duration of 0 makes this infinite, or NaN when distance is also 0, but that
		// zero-length touch already passes the tap test.
		var delta = dist/duration;
		
		if(duration <= TapMaxDuration && dist < TapMaxDistance){

			gesture = Gesture.tap;

		}else if(delta > SwipeThresholdVelocity){

			var xDelta = endPos.x - startPos.x;
			var yDelta = endPos.y - startPos.y;

			if(Mathf.Abs(xDelta) > Mathf.Abs (yDelta)){

				// Example: (0,0) to (120,30) in 0.2 s gives distance 123.7 and speed 618 > 300; x
				// dominates and 120 > 50, so swipeRight. These axis tests read the const values,
				// not the static fields.
				if(Mathf.Abs(xDelta) > HORIZONTAL_SWIPE_THRESHOLD_DISTANCE)
					gesture = xDelta < 0 ? Gesture.swipeLeft : Gesture.swipeRight;

			}else{

				if(Mathf.Abs(yDelta) > VERTICAL_SWIPE_THRESHOLD_DISTANCE)
					gesture = yDelta < 0 ? Gesture.swipeDown : Gesture.swipeUp;
			}
		}

		return gesture;
	}
}
