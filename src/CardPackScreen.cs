/*
 * Cycles an animated screen through random images. Whenever the animator is in the "ScreenOff"
 * state, Update stops the running cycle, replays the current image and starts a new cycle. Each
 * cycle picks an image index different from the current one, plays it, waits a randomized time and
 * then starts the next cycle. The field always holds the latest coroutine, so OnDestroy can stop
 * it.
 */
using UnityEngine;
using System.Collections;

public class CardPackScreen : MonoBehaviour
{
    public Animator ScreenAnimator;
    public int NumScreenImages;
    public float Duration;
    public float DurationRandomRange;

    private int currentScreenIndex = 0;
    private IEnumerator showRandomScreenCoroutine = null;
    
    void Update()
    {
        if (ScreenAnimator.GetCurrentAnimatorStateInfo(0).IsName("ScreenOff"))
        {
            if (showRandomScreenCoroutine != null)
            {
                StopCoroutine(showRandomScreenCoroutine);
            }

            ScreenAnimator.Play("Screen" + currentScreenIndex);

            showRandomScreenCoroutine = ShowRandomScreen();
            StartCoroutine(showRandomScreenCoroutine);
        }
    }

    void OnDestroy()
    {
        if (showRandomScreenCoroutine != null)
        {
            StopCoroutine(showRandomScreenCoroutine);
        }
    }

    private IEnumerator ShowRandomScreen()
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to
        // NumScreenImages - 1.
        int randomScreenIndex = Mathf.FloorToInt(Random.Range(0, NumScreenImages));
        while (randomScreenIndex == currentScreenIndex)
        {
            randomScreenIndex = Mathf.FloorToInt(Random.Range(0, NumScreenImages));
        }

        currentScreenIndex = randomScreenIndex;

        ScreenAnimator.Play("Screen" + currentScreenIndex);

        // The wait is centered on Duration. With Duration 4 and a range of 2, the wait falls
        // between 3 and 5 seconds.
        float duration = (Duration - DurationRandomRange * 0.5f) + Random.Range(0, DurationRandomRange);
        yield return new WaitForSeconds(duration);

        // The next cycle is stored before it starts, so Update and OnDestroy stop the most recent
        // one.
        showRandomScreenCoroutine = ShowRandomScreen();
        StartCoroutine(showRandomScreenCoroutine);
    }
}
