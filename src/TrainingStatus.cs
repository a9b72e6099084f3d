/*
 * Shows a training task's countdown and progress bar, or a completed label once its end time has
 * passed. Init stores the task and its total time, shows the commander card when Leader is set,
 * and then calls Refresh. Update counts down locally and calls Refresh each time a whole second
 * passes. Refresh recomputes the remaining time from EndTime and GameTime.seconds.
 */
using System;
using UnityEngine;
using static DorvaDex.AbstractManagers;
using TMPro;

public class TrainingStatus : MonoBehaviour {
	public LeaderCardSmall Leader;
	public TextMeshPro TrainingCompleteText;
	public GameObject Speedup;
	public TextMeshPro TimeText;

	public GameObject ProgressFill;
	public GameObject ProgressEdge;
	public tk2dUIMask ProgressMask;
	public float ProgressMinPosX = -1.75f;
	public float ProgressMaxPosX = 1.75f;

	private ServiceUserTaskData _task;
	private float _timeRemaining;
	private float _totalTrainingTime;

	////////////////////////////////////////////////////////////////////////////
	// ACCESSORS
	////////////////////////////////////////////////////////////////////////////

	public Action<TrainingStatus> OnClick {
		get; set;
	}

	public bool touchEnabled {
		get {
			return GetComponent<tk2dUIItem>().enabled;
		}
		set {
			GetComponent<tk2dUIItem>().enabled = value;
		}
	}

	////////////////////////////////////////////////////////////////////////////
	// MAIN
	////////////////////////////////////////////////////////////////////////////

	public void Init(ServiceUserTaskData task, float totalTime) {
		_task = task;
		if(Leader != null) {
			var deckData = Managers.Deck.GetCommander(_task.TaskID1);
			Leader.Init(Managers.Card.GetCardByID(deckData.CardID), deckData.Level);
		}
		_timeRemaining = Mathf.Max(((_task.EndTime - GameTime.seconds)), 0);
		_totalTrainingTime = totalTime;
		Refresh();
	}

	private void Update() {
		if(_timeRemaining > 0f) {
			// Refresh runs only when the floor drops. For example, going from 10.2 to 9.9 moves
			// the floor from 10 to 9.
			if(Mathf.Floor(_timeRemaining -  Time.deltaTime) < Mathf.Floor(_timeRemaining))
				Refresh();
			_timeRemaining -= Time.deltaTime;
		}
	}

	public void Refresh() {
		_timeRemaining = Mathf.Max(_task.EndTime - GameTime.seconds, 0);
		// After the clamp, exactly 0 means the end time has passed, and Update then stops counting
		// because it needs a value above 0.
		if(_timeRemaining == 0f) {
			TrainingCompleteText.gameObject.SetActive(true);
			Speedup.SetActive(false);
			ProgressMask.gameObject.SetActive(false);
			ProgressEdge.gameObject.SetActive(false);
		}
		else {
			_timeRemaining = _task.EndTime - GameTime.seconds;
			TimeSpan t = TimeSpan.FromSeconds(_timeRemaining);

			TrainingCompleteText.gameObject.SetActive(false);
			Speedup.SetActive(true);
			// Hours are total hours, so 90000 s shows as 25:00:00.
			TimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds);

			ProgressMask.gameObject.SetActive(true);
			// This is the elapsed fraction. For example, a total of 100 with 25 remaining gives
			// 0.75, and the bar edge lands at -1.75 + 0.75 * 3.5 = 0.875.
			float showPercent = (_totalTrainingTime - _timeRemaining)/_totalTrainingTime;
			float maxRange = ProgressMaxPosX - ProgressMinPosX;
			float newPosX = Mathf.Max(ProgressMinPosX + (maxRange * showPercent), ProgressMinPosX);
			// The edge is shown only between 5% and 95% progress.
			ProgressEdge.gameObject.SetActive(showPercent > 0.05f && showPercent < 0.95f);
			ProgressMask.transform.localPosition = new Vector3(newPosX, ProgressMask.transform.localPosition.y, ProgressMask.transform.localPosition.z);
			ProgressEdge.transform.localPosition = new Vector3(newPosX, ProgressEdge.transform.localPosition.y, ProgressEdge.transform.localPosition.z);
		}
	}
	
	private void OnClickHandler() {
		if(OnClick != null) {
			OnClick.Invoke(this);
		}
	}
}
