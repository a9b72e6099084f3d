/*
 * Plays a looping arrow hint that travels along a curved path from a drag source's position to a
 * destination's position, until a tutorial action with a matching name arrives. Show records both
 * positions and the action name, starts the chain built by dragHintAnim and subscribes to
 * "TUTORIAL_ACTION". Each chain's completion handler builds and plays a fresh chain, so the hint
 * repeats indefinitely. OnTutorialAction ends the loop by destroying the current chain,
 * unsubscribing and destroying this object.
 */
using LanviMex.Data;
using UnityEngine;


public class DragHintView : MonoBehaviour
{
	public Transform ArrowContainer;
	public tk2dSprite ArrowSprite;

	private Vector3 startPos;
	private Vector3 targetPos;
	private string closeOnAction;
	private GoTweenChain anim;

	public void Show(TutorialHighlightView dragObject, TutorialHighlightView destinationObject, string action)
	{
		// Local positions are copied as-is and later assigned as ArrowContainer's local position,
		// so the path is expressed in the highlight views' local coordinates.
		this.startPos = dragObject.transform.localPosition;
		this.targetPos = destinationObject.transform.localPosition;
		this.closeOnAction = action;

		LanviMex.Utils.ScreenUtil.SetSortingLayer (ArrowContainer.gameObject, "TutorialMessage", true);

		this.ArrowContainer.localPosition = this.startPos;
		this.anim = this.dragHintAnim();
		this.anim.play();

		// OnDestroy removes this subscription again if the object is destroyed some other way.
		Messenger<TutorialAction>.AddListener ("TUTORIAL_ACTION", OnTutorialAction);
	}

	void OnDestroy()
	{
		Messenger<TutorialAction>.RemoveListener ("TUTORIAL_ACTION", OnTutorialAction);
	}

	private GoTweenChain dragHintAnim()
	{
		GoTweenChain seq = new GoTweenChain ();
		seq.autoRemoveOnComplete = true;

		GoTweenFlow animArrowPath = new GoTweenFlow ();
		animArrowPath.autoRemoveOnComplete = true;
		PositionPathTweenProperty tweenProp;

		// The middle path point sits halfway along the dominant axis and is pushed sideways by a
		// quarter of the distance (at least 0.5). For example, start (0,0) and target (4,1) give
		// offsetX 2 and offsetY -1.03, so the point is (2,-1.03).
		float offsetMagnitude = (this.targetPos - this.startPos).magnitude;
		float deltaX = targetPos.x - startPos.x;
		float deltaY = targetPos.y - startPos.y;
		float offsetX;
		float offsetY;
		if ( Mathf.Abs (deltaX) > Mathf.Abs (deltaY) ) {
			offsetX = (targetPos.x - startPos.x) / 2f;
			offsetY = (startPos.y > targetPos.y) ? Mathf.Max (offsetMagnitude * 0.25f, 0.5f) : -Mathf.Max (offsetMagnitude * 0.25f, 0.5f);
		} else {
			offsetX = (startPos.x > targetPos.x) ? Mathf.Max (offsetMagnitude * 0.25f, 0.5f) : -Mathf.Max (offsetMagnitude * 0.25f, 0.5f);
			offsetY = (targetPos.y - startPos.y) / 2f;
		}

		Vector3 curPoint1 = new Vector3(startPos.x + offsetX, startPos.y + offsetY, startPos.z);

		// Three nodes make the spline bend through curPoint1 instead of running straight.
		Vector3[] path = new Vector3[] { startPos, curPoint1, targetPos };
		GoSpline spline1 = new GoSpline (path, false);
		// NextPathNode turns the container toward the next node, so the arrow points along its
		// direction of travel.
		tweenProp = new PositionPathTweenProperty (spline1, false, true, GoLookAtType.NextPathNode, null);
		animArrowPath.insert ( 0, new GoTween (this.ArrowContainer, 1, new GoTweenConfig ().addTweenProperty (tweenProp).setEaseType (GoEaseType.QuadInOut)));

		// Both scale tweens end at 1s with the path tween: the arrow grows to 1.2 over 0.3s, then
		// shrinks back over the last 0.3s.
		animArrowPath.insert ( 0, new GoTween (this.ArrowContainer, 0.3f, new GoTweenConfig ().scale (1.2f, false).setEaseType (GoEaseType.QuadIn)));
		animArrowPath.insert ( 0.7f, new GoTween (this.ArrowContainer, 0.3f, new GoTweenConfig ().scale (1f, false).setEaseType (GoEaseType.QuadOut)));

		GoTween animArrowFadeOut = new GoTween (this.ArrowSprite, 0.25f, new GoTweenConfig ().colorProp ("color", Color.clear, false));
		// One cycle lasts 1.75s: 1s of movement, a 0.25s fade to clear, then a 0.5s pause.
		seq.append (animArrowPath).append (animArrowFadeOut).appendDelay (0.5f);

		// Undoes the previous cycle's fade and end position before the next run.
		seq.setOnBeginHandler ((AbstractGoTween obj) => {
			this.ArrowSprite.color = Color.white;
			this.ArrowContainer.localPosition = this.startPos;
		});

		seq.setOnCompleteHandler((AbstractGoTween obj) => {
			// anim is replaced so that OnTutorialAction always destroys the chain that is
			// currently playing.
			this.anim = this.dragHintAnim();
			this.anim.play();
		});

		return seq;
	}

	private void OnTutorialAction(TutorialAction action)
	{
		if ( action.Name == this.closeOnAction )
		{
			Messenger<TutorialAction>.RemoveListener ("TUTORIAL_ACTION", OnTutorialAction);
			this.anim.destroy();
			this.gameObject.SetActive( false );
			GameObject.Destroy( this.gameObject );
		}
	}
}
