/*
 * Runs data-driven tutorials: each tutorial is a list of steps whose triggers are matched against
 * named game events, and a matching step dims the screen with an overlay and shows messages,
 * highlights, arrows or an action. Tutorial data is parsed on startup and on localization updates,
 * keeping only tutorials not yet complete, and progress is held per tutorial as the index of the
 * next step. Game code calls EventTriggered, which picks at most one tutorial; ShowStep then
 * advances its progress, activates the shared overlay and renders the step. After the last step,
 * CompleteTutorial stores the completion in PlayerPrefs, raises TUTORIAL_COMPLETE and closes the
 * overlay. Only one tutorial is active at a time, identified by ActiveTutorialID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LanviMex.Data;

public class TutorialManager : GameManager
{	
	private const bool IS_TUTORIAL_ACTIVE = true;

	/// <summary>
	/// Tutorials still pending, keyed by ID. LoadData fills it with incomplete ones, and
	/// CompleteTutorial or AutoCompleteTutorial remove an entry once done.
	/// </summary>
	private Dictionary<int, Tutorial> _Tutorials;
	/// <summary>
	/// Per tutorial, the index of the next step whose trigger EventTriggered checks. ShowStep sets
	/// it to the shown step plus one, so a value equal to the step count means every step has run.
	/// </summary>
	private Dictionary<int, int> _TutorialProgress;

	// data contents controllable by user actions
	private GameObject Container;
	/// <summary>
	/// True only after a fade-in chain finishes. The tap handler ignores taps while it is false,
	/// and every fade-out clears it.
	/// </summary>
	private bool ContainerIsActive;
	/// <summary>
	/// Child of Container, so it is destroyed with the overlay and recreated by the next Activate
	/// that builds one.
	/// </summary>
	private TutorialMessageView MessageView;
	
	// current status
	private int ActiveTutorialID;
	/// <summary>
	/// Index of the step most recently started, shared by all tutorials. ShowStep compares it with
	/// its own index to tell whether a later step took over.
	/// </summary>
	private int ActiveTutorialStep;


	public bool IsActive
	{
		get { return ActiveTutorialID > 0; }
	}

	public bool IsVisible
	{
		get
		{
			if(!IsActive || !_Tutorials.ContainsKey(ActiveTutorialID))
			{
				return false;
			}

			// Uses the next-step index's neighbour stored in ActiveTutorialStep; the tutorial's entry
			// may be removed before Deactivate clears the ID.
			TutorialStep tutorialStep = _Tutorials[ActiveTutorialID].Steps[ActiveTutorialStep];

			// Visible when the step shows a message, highlight or arrow; an action alone does not
			// count.
			if(tutorialStep.Message != null)
			{
				return true;
			}
			else if(tutorialStep.Highlights != null && tutorialStep.Highlights.Count > 0)
			{
				return true;
			}
			else if(tutorialStep.Arrows != null && tutorialStep.Arrows.Count > 0)
			{
				return true;
			}

			return false;
		}
	}

	public override void Startup()
	{
		// SCENE_OPEN events depend on this listener. Reloading on localization updates rebuilds
		// both dictionaries, which resets every pending tutorial's progress to its first step.
		Messenger.AddListener("SCENE_READY", OnSceneReady);
		Messenger.AddListener("LOCALIZATION_UPDATED", LoadTutorialData);

		LoadTutorialData();
	}

	public override void Shutdown()
	{
		Messenger.RemoveListener("SCENE_READY", OnSceneReady);
		Messenger.RemoveListener("LOCALIZATION_UPDATED", LoadTutorialData);

		_status = TManagerStatus.Shutdown;
	}

	private void LoadTutorialData()
	{
		StartCoroutine(LoadData(DorvaDex.AbstractManagers.Data.GetData("tutorial")));
	}

	private IEnumerator LoadData(string data)
	{
		Debug.Log("loading tutorial data...");
		// Every tutorial in the raw "tutorial" data is parsed here; filtering happens below.
		List<Tutorial> allTutorials = new DorvaDex.Data.StaticDataProvider<Tutorial, TutorialMapper>(data).SelectAll();

		// Both tables are replaced before the first yield, so events arriving during the load find
		// nothing to trigger.
		_Tutorials = new Dictionary<int, Tutorial>();
		_TutorialProgress = new Dictionary<int, int>();
		// yield so we load tutorials in the background
		yield return null;
		
		foreach(Tutorial t in allTutorials)
		{
			// Tutorials completed, by PlayerPrefs flag or by CheckBreakingTutorials, are left out
			// and cannot trigger from events until ActivateTutorial adds one back.
			if(IsTutorialComplete(t.ID))
			{
				continue;
			}
			else if((t.ABTest == "battlefieldCombos" && !Managers.Player.UsingBattlefieldCombos))
			{
				continue;
			}
			else
			{
				_Tutorials[t.ID] = t;
				_TutorialProgress[t.ID] = 0;
			}
		}

		yield return null;
		
		Debug.Log ("tutorials loaded");
		// Until this is first set, OnSceneReady and OnLevelWasLoaded ignore their calls.
		_status = TManagerStatus.Started;
	}


	/// <summary>
	/// Unity calls this after each scene load; once the manager has started, it closes any open
	/// tutorial.
	/// </summary>
	void OnLevelWasLoaded()
	{
		// wait until core managers are initialized
		if (_status != TManagerStatus.Started)
		{
			return;
		}
		
		Deactivate();
	}

	// used to wait until a tutorial is complete to start other events
	public IEnumerator WaitWhileActive()
	{
		// Ends only when Deactivate clears ActiveTutorialID; for a finished tutorial that happens
		// half a second after CompleteTutorial starts.
		while(IsActive)
		{
			yield return null;
		}
	}

	private void OnSceneReady()
	{
		// wait until core managers are initialized
		if (_status != TManagerStatus.Started)
		{
			return;
		}

		// Passing the scene name as the value lets a step trigger on entering a given scene.
		EventTriggered(TutorialEvents.SCENE_OPEN, SceneManager.GetActiveScene().name);
	}

	/// <summary>
	/// A null trigger matches every event; otherwise each field that is set must equal the current
	/// scene name, the event name or the value. Example: a trigger with Event "tap" and no Value
	/// matches both EventTriggered("tap") and EventTriggered("tap", "x"), but only in its Scene if
	/// one is given.
	/// </summary>
	private bool TriggerMatch(TutorialTrigger t, string eventName, string eventValue)
	{
		if(t == null)
		{
			return true;
		}

		if(t.Scene != null)
		{
			if(t.Scene != SceneManager.GetActiveScene().name)
			{
				return false;
			}
		}

		if(t.Event != null && t.Event != eventName)
		{
			return false;
		}

		if(t.Value != null && t.Value != eventValue)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Starts a tutorial at step 0, re-reading it from the data even if it is complete or was
	/// filtered out, and shows that first step without checking its trigger.
	/// </summary>
	public void ActivateTutorial(int tutorialID)
	{
		// create / set up the tutorial we're trying to activate
		Tutorial t = new DorvaDex.Data.StaticDataProvider<Tutorial, TutorialMapper>(DorvaDex.AbstractManagers.Data.GetData("tutorial")).FindByID(tutorialID);
		_Tutorials[tutorialID] = t;
		_TutorialProgress[tutorialID] = 0;

		// show the first step
		ActiveTutorialStep = _TutorialProgress[tutorialID];
		StartCoroutine(ShowStep(tutorialID, ActiveTutorialStep));
	}

	/// <summary>
	/// Tests the event against the next step's trigger of each pending tutorial, starts the first
	/// step that matches, and returns whether one started.
	/// </summary>
	public bool EventTriggered(string name, string value = null)
	{
		bool triggered = false;

		Debug.Log("Tutorial Event: " + name + " " + value);

		TutorialTrigger trigger = null;
		foreach(Tutorial tutorial in _Tutorials.Values)
		{
			// skip checking triggers for non-open tutorials
			if(IsActive && tutorial.ID != ActiveTutorialID && name != TutorialEvents.TUTORIAL_COMPLETE)
			{
				continue;
			}

			// don't trigger a tutorial more than once, i.e. until the progress is incremented
			if(_TutorialProgress[tutorial.ID] >= tutorial.Steps.Count)
			{
				continue;
			}
			trigger = tutorial.Steps[_TutorialProgress[tutorial.ID]].Trigger;
			// if the event matches the trigger for this step, go ahead and trigger
			if(TriggerMatch(trigger, name, value))
			{
				trackTutorialAction(tutorial);
				// ShowStep runs synchronously up to its first yield, so progress is already
				// advanced when this returns, and a second event in the same frame tests the
				// following step's trigger.
				ActiveTutorialStep = _TutorialProgress[tutorial.ID];
				StartCoroutine(ShowStep(tutorial.ID, ActiveTutorialStep));
				triggered = true;
				// At most one tutorial advances per event: the first match in dictionary
				// enumeration order.
				break;
			}
		}

		return triggered;
	}

	/// <summary>
	/// Sends the analytics record for the step about to run, read at its progress index before
	/// ShowStep advances it.
	/// </summary>
	private void trackTutorialAction(Tutorial tutorial)
	{
		int step = _TutorialProgress[tutorial.ID];
		TutorialStep tutorialStep = tutorial.Steps[step];

		// Steps with either tracking field empty are not reported.
		if(tutorialStep.TrackingStep == string.Empty || tutorialStep.TrackingDescription == string.Empty)
		{
			return;
		}


		Dictionary<string, object> dict = new Dictionary<string, object>() {
			{"tutorial_type", tutorial.Name},
			{"is_final", tutorialStep.TrackingFinal},
			{"description", tutorialStep.TrackingDescription},
			{"step_number", tutorialStep.TrackingStep}
		};

        Managers.Analytics.SendBasicEvent("tutorial_step_ends", dict);

		// Final steps also log a second analytics event.
		if (tutorialStep.TrackingFinal) {
			KongregateAPI.GetAPI().Analytics.AddEvent("adjust.YOUR_EVENT_TOKEN");
		}
	}

	private IEnumerator CheckTrigger(string name, string value)
	{
		yield return null;
	}

	/// <summary>
	/// Marks the tutorial active and builds the overlay if none exists. A container surviving from
	/// the previous tutorial is reused, so TUTORIAL_ACTIVATED is broadcast only when a new one is
	/// built.
	/// </summary>
	private void Activate (int TutorialID)
	{
		ActiveTutorialID = TutorialID;

		if(Container == null)
		{
			Container = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/TutorialContainer"));
			ContainerIsActive = false;
			// create message view
			MessageView = ((GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/Message"))).GetComponent<TutorialMessageView>();
			MessageView.transform.SetParent(Container.transform);
			MessageView.transform.localPosition = Vector3.zero;
			// tap handler
			Container.GetComponent<tk2dUIItem>().OnClick += delegate() {
				if(ContainerIsActive)
				{
					EventTriggered(TutorialEvents.TAP);
				}
			};

			// dispatch event when tutorial activated
			Messenger.Broadcast("TUTORIAL_ACTIVATED");
		}
	}

	/// <summary>
	/// With no ID, it always closes the overlay. With an ID, it closes only if that tutorial is
	/// still active, so a delayed close from CompleteTutorial cannot shut a tutorial that started
	/// meanwhile.
	/// </summary>
	private void Deactivate(int TutorialID = 0)
	{
		// if we are trying to close a specific tutorial, and the tutorial is not active, abort
		if(TutorialID > 0 && TutorialID != ActiveTutorialID)
		{
			return;
		}

		// Progress is kept, so a later matching event resumes the tutorial at its next step.
		ActiveTutorialID = 0;

		if (Container != null)
		{
			// Destroying the container also removes the message view and any views parented to it.
			GameObject.Destroy(Container);
			Container = null;

			// dispatch event when tutorial deactivated
			Messenger.Broadcast("TUTORIAL_DEACTIVATED");
		}
	}

	/// <summary>
	/// Renders one step: activation and the progress increment happen at once, and the rest happens
	/// one frame later.
	/// </summary>
	private IEnumerator ShowStep(int TutorialID, int StepIndex)
	{
		Activate(TutorialID);

		// Set before the first yield so the same step cannot start twice. Example: showing step
		// index 2 of 4 stores 3.
		_TutorialProgress[TutorialID] = StepIndex + 1;

		yield return null;

		// Every step first drops the dim background and tap input; the fade-ins below restore them
		// for steps that have them.
		ContainerFadeOut();

		Debug.Log(string.Format("Tutorial #{0} Step {1}/{2}", TutorialID, StepIndex + 1, _Tutorials[TutorialID].Steps.Count));

		TutorialStep step = _Tutorials[TutorialID].Steps[StepIndex];

		// hide the current message if we need to, and wait for fade out
		if(MessageView.IsVisible)
		{
			// if there is a new message this step, don't wait to start the fade, otherwise wait
			if(step.Message == null)
			{
				StartCoroutine(MessageView.HideMessage());	
			}
			else
			{
				yield return StartCoroutine(MessageView.HideMessage());					
			}
		}

		// unhighlight specified
		if(step.Unhighlights != null)
		{
			foreach(string targetName in step.Unhighlights)
			{
				// "all" clears every highlight and ends the loop, ignoring any names listed after
				// it.
				if(targetName == "all")
				{
					ClearAllHighlights();
					break;
				}
				else
				{
					ClearHighlight(targetName);
				}
			}
		}

		// Arrows from the previous step are always removed; highlights stay unless they are
		// unhighlighted.
		ClearArrows();

		// Longest highlight or arrow delay of this step, used only to hold back a drag hint.
		float delay = 0f;

		// highlight specified
		if(step.Highlights != null)
		{
			foreach(TutorialHighlight highlight in step.Highlights)
			{
				delay = Mathf.Max(highlight.Delay, delay);
				StartCoroutine(ShowHighlight(highlight));
			}
		}

		// arrows specified
		if(step.Arrows != null)
		{
			foreach(TutorialArrow arrow in step.Arrows)
			{
				delay = Mathf.Max(arrow.Delay, delay);
				StartCoroutine(ShowArrow(arrow));
			}
		}

		// show message
		if(step.Message != null)
		{
			ShowMessage(step.Message);
		}

		// wait and run action if necessary
		if(step.Action != null)
		{
			if(step.Action.Name == TutorialActions.SHOW_DRAG_HINT)
			{
				// ShowHighlight creates highlight views only after its delay, so this wait lets
				// them exist before the hint searches for them. Example: highlight delays of 0.5
				// and 1.2 make the hint wait 1.2 s.
				yield return new WaitForSeconds(delay);	
			}

			ShowAction(step.Action);
		}

		// If a later step started while this coroutine waited, or the action itself triggered one
		// synchronously (ENTER_NAME does when a name is set), this step stops here and leaves
		// completion to that step.
		if(ActiveTutorialStep != StepIndex)
		{
			yield break;
		}

		// check if tutorial complete
		if(_Tutorials[TutorialID].Steps.Count <= _TutorialProgress[TutorialID])
		{
			StartCoroutine(CompleteTutorial(TutorialID));
		}
	}

	/// <summary>
	/// Drops the tutorial, stores the "TutorialComplete_&lt;ID&gt;" flag that IsTutorialComplete
	/// reads, and closes the overlay after the fade-out.
	/// </summary>
	private IEnumerator CompleteTutorial(int TutorialID)
	{
		Debug.Log(string.Format("Tutorial #{0} Complete", TutorialID));

		// clean up
		_Tutorials.Remove(TutorialID);
		_TutorialProgress.Remove(TutorialID);

		PlayerPrefs.SetInt("TutorialComplete_" + TutorialID, 1);

		// Another tutorial may start from this; if one does, it becomes active and the Deactivate
		// below does nothing, so the overlay carries on for it.
		EventTriggered(TutorialEvents.TUTORIAL_COMPLETE, TutorialID.ToString());

		ContainerFadeOut();

		// The wait outlasts the 0.25 s fade-out, so the overlay is destroyed after it has cleared.
		yield return new WaitForSeconds(0.5f);

		Deactivate(TutorialID);
	}

	private void ShowMessage(TutorialMessage message)
	{
		// The dim background and tap input start after the message's own delay.
		ContainerFadeIn(message.Delay);
		MessageView.ShowMessage(message);
	}

	// show arbitrary view
	private void ShowAction(TutorialAction action)
	{
		// Cases build their view under the overlay or start a mission; any other name goes out as
		// a TUTORIAL_ACTION broadcast.
		switch(action.Name)
		{
			case TutorialActions.SELECT_LEADER:
				ContainerFadeIn();
				GameObject leaderViewGO = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/LeaderSelect"));
				leaderViewGO.transform.SetParent(Container.transform, false);
				LeaderSelectView leaderView = leaderViewGO.GetComponent<LeaderSelectView>();
				leaderView.Show();
				break;
			case TutorialActions.ENTER_NAME:
				ContainerFadeIn();
				// A name other than empty or "Player" skips the input and raises NAME_ENTERED at
				// once, so the step waiting on it follows.
				if(Managers.Player.PlayerName == string.Empty || Managers.Player.PlayerName == "Player")
				{
					GameObject nameInputGO = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/NameInput"));
					nameInputGO.transform.SetParent(Container.transform, false);
					NameInputView nameInput = nameInputGO.GetComponent<NameInputView>();
					nameInput.Show();
				}
				else
				{
					EventTriggered(TutorialEvents.NAME_ENTERED);
				}
				break;
			case TutorialActions.START_MISSION:
				// Touch stays off while the mission request is pending; only the failure path
				// turns it back on here.
				Managers.Screen.TouchEnabled = false;
				// missionId must be an integer string, since int.Parse throws on anything else.
				Managers.Mission.StartMission(int.Parse(action.Args["missionId"]), delegate(StartMissionResponse x)
				{
					if(x.Response.Result)
					{
						Managers.Screen.NavigateTo(TScreen.Combat);	
					}
					else 
					{
						Managers.Screen.TouchEnabled = true;
						Deactivate();
					}					
				});
				break;
			case TutorialActions.SHOW_DRAG_HINT:
				// look for views with highlight scripts referencing card names
				TutorialHighlightView dragView = null;
				TutorialHighlightView dropView = null;
				// A tag match takes precedence over a name match, and each later matching view
				// replaces an earlier one, so the last view found wins.
				foreach(TutorialHighlightView highlightView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)))
				{
					// match an empty name to a tag, or name to name
					if(action.Args.ContainsKey("dragObjectTag") && highlightView.tag == action.Args["dragObjectTag"])
					{
						dragView = highlightView;
					}
					else if(highlightView.TargetName == action.Args["dragObject"])
					{
						dragView = highlightView;						
					}
					if(highlightView.TargetName == action.Args["destinationObject"])
					{
						dropView = highlightView;
					}
				}

				// If either end is missing, no hint is shown and nothing reports it.
				if(dragView != null && dropView != null)
				{
					GameObject dragHintGO = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/DragHint"));
					dragHintGO.transform.SetParent(Container.transform, false);
					DragHintView dragHint = dragHintGO.GetComponent<DragHintView>();
					dragHint.Show(dragView, dropView, action.Args["closeOnAction"]);	
				}
				break;
            case TutorialActions.SHOW_IP_INTRO:
                ContainerFadeIn();
                GameObject introGO = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/IPIntro"));
				introGO.transform.SetParent(Container.transform, false);
				IPIntroView introView = introGO.GetComponent<IPIntroView>();
				introView.SetIP(action.Args["ip"]);
				introView.Show(3);
                break;

			case TutorialActions.SHOW_SIEGE_INTRO:
				ContainerFadeIn();
				GameObject introSiegeImageGo = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/Popups/GuildSiegeIntroPopup"));
				introSiegeImageGo.transform.SetParent(Container.transform, false);
				introSiegeImageGo.GetComponent<GuildSiegeIntroPopup>().Show();
				break;

			default:
				Messenger<TutorialAction>.Broadcast("TUTORIAL_ACTION", action);
				break;
		}
	}

	// remove a tutorial highlight
	private void ClearHighlight(string targetName)
	{
		// Every view with that target name is destroyed, not only the first.
		foreach(TutorialHighlightView highlightView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)))
		{
			if(highlightView.TargetName == targetName)
			{
				GameObject.Destroy(highlightView.gameObject);				
			}
		}
	}

	// remove all tutorial highlights
	private void ClearAllHighlights()
	{
		foreach(TutorialHighlightView highlightView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)))
		{
			// Unity destroys these at the end of the frame, not immediately.
			GameObject.Destroy(highlightView.gameObject);
		}
	}

	// show animation and make an object selectable, if it has the proper name
	private IEnumerator ShowHighlight(TutorialHighlight th)
	{
		// The fade-in uses the same delay, so dimming and highlight appear together. With
		// ShowHighlight false, the background stays clear but taps are still enabled after the
		// delay.
		ContainerFadeIn(th.Delay, th.ShowHighlight);

		yield return new WaitForSeconds(th.Delay);

		// look for existing highlights
		TutorialHighlightView existingHighlightView = null;
		// An existing view for this name is re-initialised rather than duplicated.
		foreach(TutorialHighlightView highlightView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)))
		{
			if(highlightView.TargetName == th.Name)
			{
				existingHighlightView = highlightView;
				break;
			}
		}

		// Without a Tag, the search uses HIGHLIGHT, which SetHighlightable assigns.
		foreach(GameObject o in GameObject.FindGameObjectsWithTag((th.Tag == null) ? TutorialTags.HIGHLIGHT : th.Tag))
		{
			// name is null, or we are using a tag, or it matches
			if(th.Name == null || th.Name == o.name)
			{
				// Once a view exists, later matching objects only re-initialise it, so one call
				// creates at most one new view.
				if(existingHighlightView == null)
				{
					existingHighlightView = ((GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/TutorialHighlight"))).GetComponent<TutorialHighlightView>();
					// A new view attaches to the object and to the overlay; the shorter Init below
					// only refreshes handlers and options.
					existingHighlightView.Init(o, Container.transform, th.OnTap, th.OnDrag, th.DragTarget, th.Order, th.ShowHighlight);

				}
				else
				{
					existingHighlightView.Init(th.OnTap, th.OnDrag, th.DragTarget, th.Order, th.ShowHighlight);
				}
			}
		}
	}

	private void ClearArrows()
	{
		// Only arrows are hidden; the highlight views remain.
		foreach(TutorialHighlightView highlightView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)))
		{
			highlightView.HideArrow();
		}
	}

	// point an arrow at a tutorial highlight view
	private IEnumerator ShowArrow(TutorialArrow arrow)
	{
		ContainerFadeIn(arrow.Delay, arrow.ShowHighlight);

		yield return new WaitForSeconds(arrow.Delay);

		// The sound plays even when no view matches ObjectID.
		Managers.Audio.PlaySound("Tutorial/lanvimex_tutorial_help_arrow");

		// Arrows attach only to views present once the delay ends; none are created here.
		foreach(TutorialHighlightView highlightView in GameObject.FindObjectsOfType(typeof(TutorialHighlightView)))
		{
			if(highlightView.TargetName == arrow.ObjectID)
			{
				highlightView.ShowArrow(arrow.Position, arrow.OffsetX, arrow.OffsetY);
			}
		}
	}

	/// <summary>
	/// Enables the collider so the overlay catches taps, and sets ContainerIsActive only when the
	/// chain ends. Example: a delay of 1.5 with isVisible true dims to 80% black over 0.25 s, so
	/// taps count from 1.75 s.
	/// </summary>
	private void ContainerFadeIn(float delay = 0.0f, bool isVisible = true)
	{
		Container.GetComponent<BoxCollider>().enabled = true;

		// Stopping running tweens on the sprite keeps an earlier fade from fighting this one.
		Go.killAllTweensWithTarget(Container.GetComponent<tk2dSlicedSprite>());

		GoTweenChain tweenChain = new GoTweenChain();
		ContainerIsActive = false;
		tweenChain.setOnCompleteHandler( (x) => { ContainerIsActive = true; } );
		tweenChain.autoRemoveOnComplete = true;

		if(delay > 0)
		{
			tweenChain.appendDelay(delay);
		}

		// background color fade in
		if(isVisible)
		{
			GoTween tween = new GoTween(Container.GetComponent<tk2dSlicedSprite>(), 0.25f, new GoTweenConfig().colorProp("color", new Color(0f, 0f, 0f, 0.8f)).setEaseType(GoEaseType.QuadOut));
			tweenChain.append(tween);
		}

		tweenChain.play();

	}

	private void ContainerFadeOut(float delay = 0.0f)
	{
		// Taps are taken away immediately rather than at the end of the fade, so no TAP fires
		// while the overlay clears.
		ContainerIsActive = false;
		Container.GetComponent<BoxCollider>().enabled = false;

		Go.killAllTweensWithTarget(Container.GetComponent<tk2dSlicedSprite>());

		GoTweenChain tweenChain = new GoTweenChain();
		tweenChain.autoRemoveOnComplete = true;

		if(delay > 0)
		{
			tweenChain.appendDelay(delay);
		}

		// background color fade out
		GoTween tween = new GoTween(Container.GetComponent<tk2dSlicedSprite>(), 0.25f, new GoTweenConfig().colorProp("color", Color.clear).setEaseType(GoEaseType.QuadIn));
		tweenChain.append(tween);

		tweenChain.play();
	}

	public void SetHighlightable(GameObject o)
	{
		// Tagged objects become targets for highlights that name no Tag of their own.
		o.tag = TutorialTags.HIGHLIGHT;
	}

	public void SetLastCard(GameObject o)
	{
		// Untagging earlier holders first leaves LAST_CARD on exactly one object.
		GameObject[] lastCards = GameObject.FindGameObjectsWithTag(TutorialTags.LAST_CARD);
		foreach(GameObject c in lastCards)
		{
			c.tag = "Untagged";
		}
		o.tag = TutorialTags.LAST_CARD;
	}

	// we need to pull player and leader names in programatically since tutorial can't use the localization manager
	public string FormattedMessage(string msg)
	{
		// {LeaderIP} and {LeaderName} get fixed text; only {PlayerName} comes from player data.
		return msg.Replace("{PlayerName}", Managers.Player.PlayerName).Replace("{LeaderIP}", "Family Guy").Replace("{LeaderName}", "Peter");
	}

	public bool IsTutorialComplete(int TutorialID)
	{
		// GetInt returns 0 for a missing key, so an unset flag falls through to
		// CheckBreakingTutorials.
		bool tutorialComplete = PlayerPrefs.GetInt("TutorialComplete_" + TutorialID) > 0 || CheckBreakingTutorials(TutorialID);
		return tutorialComplete;
	}

	/// <summary>
	/// Infers completion from game progress when the flag is unset. Example: ID 3 counts as
	/// complete once mission 2 is complete, so LoadData skips it. IDs not listed depend on the
	/// player's TutorialSetting being 1.
	/// </summary>
	public bool CheckBreakingTutorials(int TutorialID)
	{
		switch(TutorialID)
		{
			case TutorialIDs.INTRO_TUTORIAL_ID:
				return Managers.Deck.GetStartingCommanderID() != 0;
			case TutorialIDs.FIRST_COMBAT_TUTORIAL_ID:
				return Managers.Mission.CheckMissionCompletion(1);
			case TutorialIDs.QUEST_TUTORIAL_ID:
			// IDs 3 and 10001 share the same mission check.
			case TutorialIDs.BOB_BATTLE_TUTORIAL_ID:
				return Managers.Mission.CheckMissionCompletion(2);
			case TutorialIDs.FUTURAMA_BATTLE_TUTORIAL_ID:
				return Managers.Mission.CheckMissionCompletion(3);
			case TutorialIDs.AMERICAN_DAD_BATTLE_TUTORIAL_ID:
				return Managers.Mission.CheckMissionCompletion(4);
			case TutorialIDs.FAMILY_GUY_BATTLE_TUTORIAL_ID:
				return Managers.Mission.CheckMissionCompletion(5);
			case TutorialIDs.KING_OF_THE_HILL_BATTLE_TUTORIAL_ID:
				return Managers.Mission.CheckMissionCompletion(6);

			default:
				return Managers.Player.TutorialSetting == 1;
		}
	}

	// sometimes we need to complete tutorials "manually"
	public void AutoCompleteTutorial(int TutorialID)
	{
		// Tutorials already complete are left untouched.
		if(!IsTutorialComplete(TutorialID))
		{
			// When this tutorial is the active one the completion goes through CompleteTutorial,
			// which also closes the overlay.
			if(IsActive && TutorialID == ActiveTutorialID)
			{
				StartCoroutine(CompleteTutorial(TutorialID));
			}
			else
			{
				// Not active: same bookkeeping as CompleteTutorial but without the fade or closing
				// the overlay, which stays with whichever tutorial is active.
				Debug.Log (string.Format("Tutorial #{0} Complete", TutorialID));
				
				_Tutorials.Remove(TutorialID);
				_TutorialProgress.Remove(TutorialID);
				PlayerPrefs.SetInt("TutorialComplete_" + TutorialID, 1);		
				
				// Tutorials waiting on TUTORIAL_COMPLETE for this ID can still start.
				EventTriggered(TutorialEvents.TUTORIAL_COMPLETE, TutorialID.ToString());
			}
		}
	}

	public void SetFirstCombatTutorialComplete()
	{
		// This flag is separate from TutorialComplete_2; neither sets the other here.
		PlayerPrefs.SetInt ("first_combat_tutorial_complete", 1);
	}

	public bool IsFirstCombatTutorialComplete()
	{
		return PlayerPrefs.GetInt ("first_combat_tutorial_complete", 0) == 1;
	}

	public void DisableContainer()
	{
		// Hides the whole overlay without ending the tutorial; Container exists only between
		// Activate and Deactivate.
		Container.SetActive (false);
	}

	public void EnabledContainer()
	{
		Container.SetActive (true);
	}
}
