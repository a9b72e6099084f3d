/*
 * Calls NotifyMethod on its own GameObject every Interval seconds after StartTimer runs. With
 * RunOnce set, it fires once and then removes itself.
 */
using UnityEngine;

public class LocalTimer : MonoBehaviour {
	
	public float Interval = 1;
	public string NotifyMethod;
	public bool RunOnce;
	
	bool _isRunning;
	float _lastNotify;

	void Start () {
	}
	
	void Update () {

		if (!_isRunning)
			return;

		if (Time.time - _lastNotify >= Interval) {
			_lastNotify = Time.time;
			gameObject.SendMessage(NotifyMethod);

            if(RunOnce) {
                _isRunning = false;
                Destroy(this);
            }
        }
	}
	
	public void StartTimer() {
		_lastNotify = Time.time;
		_isRunning = true;
	}
	
	public void PauseTimer() {
		_isRunning = false;
	}

    /// <summary>
    /// Keeps the old start time, so after a long pause the next Update fires at once.
    /// </summary>
    public void ResumeTimer() {
        _isRunning = true;
    }

    public void StopTimer() {
		_isRunning = false;
	}
	
}
