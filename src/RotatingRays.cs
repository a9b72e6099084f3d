/*
 * Keeps a rays effect hidden until `Show`, then spins it around Z, one full turn every 15 seconds,
 * for as long as it stays active.
 */
using UnityEngine;

public class RotatingRays : MonoBehaviour
{

	// Use this for initialization
	void Awake ()
    {
        gameObject.SetActive(false);

    }

    public void Show()
    {
        gameObject.SetActive(true);
        // The rotation goes 0 to 360 over 15 s. On completion it snaps back to 0 and starts again,
        // but only while the object is still active.
        rotateRays();
    }

    public void Hide()
    {
        // Stops the current tween so it cannot restart the loop after hiding.
        Go.killAllTweensWithTarget(transform);
        gameObject.SetActive(false);
    }

    private void rotateRays()
    {
        // Clears any running tween first so repeated `Show` calls do not stack rotations.
        Go.killAllTweensWithTarget(transform);
        GoTween rayTween = new GoTween(transform, 15, new GoTweenConfig()
        .localEulerAngles(new Vector3(0, 0, 360))
        .onComplete((tween) =>
        {
            transform.localEulerAngles = new Vector3(0, 0, 0);
            if (gameObject.activeSelf) { rotateRays(); }
            

        }));
        Go.addTween(rayTween);
    }





}
