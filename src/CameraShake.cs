/*
 * Jitters this object's local position around the spot captured on enable for a timed shake, then
 * snaps back; disabling also restores that spot.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	private Transform camTransform;
	private Vector3 origPos;
	private float shakeDuration = 0f;
	private float shakeAmount = 0f;

	void OnEnable()
	{
		origPos = this.transform.localPosition;
	}

	void OnDisable()
	{
		this.transform.localPosition = origPos;
	}

	void Update()
	{
		// A zero or negative amount means idle, so Shake(d, 0) never moves the object.
		if (shakeAmount > 0f)
		{
			if (shakeDuration > 0f)
			{
				this.transform.localPosition = origPos + Random.insideUnitSphere * shakeAmount;
				shakeDuration -= Time.deltaTime;
			}
			else
			{
				shakeDuration = 0f;
				shakeAmount = 0f;
				this.transform.localPosition = origPos;
			}
		}
	}

	public void Shake(float duration, float amount = 0.2f)
	{
		shakeDuration = duration;
		shakeAmount = amount;
	}
}
