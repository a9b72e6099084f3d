/*
 * Shows the progress of a leader's training task: the leader, the current and next bonus levels, a
 * countdown and a finish-now cost. Init stores the task and an optional source island and sets the
 * starting transforms. PopInAnimation then flies the leader from the island's spot into the popup
 * while the details slide in, and PopOutAnimation plays the reverse and shows the island again.
 * Update counts the remaining time down locally and calls Refresh each time a whole second is
 * crossed. Refresh re-reads the time from the task end time, redraws the countdown and cost, and
 * hides the popup at zero.
 */
using UnityEngine;

public class LeaderTrainingProgressPopup : Popup
{
	public HeroSquadSlot Hero;
	public GameObject Details;

	public TMPro.TextMeshPro TimeText;

	public HeroSquadBonus CurrentBonus;
	public HeroSquadBonus NextBonus;

	public GameObject FinishNowButton;

	public TMPro.TextMeshPro[] CostTexts;
	public Transform[] CostIcons;

    public int FinishNowCost { get; private set; }

    /// <summary>
    /// Callback that receives the task Index when finish-now is pressed; until setOnFinishNow sets
    /// it, OnFinishNow does nothing.
    /// </summary>
    private System.Action<int> _onFinishNow;

	/// <summary>
	/// Seconds left, lowered by Update each frame and reset from the task end time by each Refresh.
	/// </summary>
	private float _trainingTimeRemaining = 0f;
	private ServiceUserTaskData _task;

	private LeaderIsland _sourceIsland;

	public LeaderTrainingProgressPopup Init( ServiceDeckCommanderData commanderData, ServiceUserTaskData task, LeaderIsland SourceIsland = null )
	{
		base.Init();

		_sourceIsland = SourceIsland;

		// Init Components
		Hero.Init( commanderData, _sourceIsland == null ? 0 : _sourceIsland.island );

		// Cached Components
		var bonuses = Managers.HeroTraining.GetBoostLevels( commanderData.CardID );
		// Both bonus panels share one boost-level list, and the next panel shows TrainingLevel +
		// 1, so a level 3 leader shows levels 3 and 4.
		CurrentBonus.Init( commanderData, bonuses, commanderData.TrainingLevel, false );
		NextBonus.Init( commanderData, bonuses, commanderData.TrainingLevel + 1, true );
		_task = task;
		// Clamped at zero so a task whose end time has passed reads as finished rather than
		// negative.
		_trainingTimeRemaining = Mathf.Max( _task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0f );

		// Setup animation and initial transforms
		if( SourceIsland == null )
		{
			// Without a source island the standard pop animation is used, and the leader and
			// details are placed at their final spots at once.
			PopAnimation = TPopAnimation.PopSettle;

			Hero.Leader.gameObject.SetActive( true );
			Hero.Leader.transform.localPosition = Vector3.zero;
			Hero.Leader.transform.localScale = Vector3.one;

			Details.transform.localPosition = Vector3.zero;
			Details.transform.localScale = Vector3.one;
			transform.localScale = Vector3.one;
		}
		else
		{
			// With a source island the custom tweens run instead: the leader starts hidden and the
			// details start 8 units (16 * 0.5) to the right, where PopInAnimation slides them back
			// from.
			PopAnimation = TPopAnimation.Custom;

			ShowSound = "UI/lanvimex_swipe";
			HideSound = "UI/lanvimex_swipe";

			Hero.Leader.gameObject.SetActive( false );
			Hero.Leader.transform.localPosition = Vector3.zero;
			Hero.Leader.transform.localScale = Vector3.one;

			Details.transform.localPosition = new Vector3( 16f * 0.5f, 0f, 0f );
			Details.transform.localScale = Vector3.one;
			transform.localScale = Vector3.one;
		}

		return this;
	}

    public override AbstractGoTween PopInAnimation()
    {
		// The victory expression coroutine runs alongside the tweens and is not part of the
		// returned flow.
		StartCoroutine( Hero.Leader.ShowExpression( LeaderIsland.Expression.victory, 1f ) );

        var group = new GoTweenFlow();
		group.autoRemoveOnComplete = true;

		// Hide everything that uses an island
		Hero.TrainingLevel.gameObject.SetActive( false );
		// These stay hidden while the leader moves, and the chain's completion handler shows them
		// again.
		Hero.SquadBonus.gameObject.SetActive( false );

		// Position the avatar over the hero
		Go.killAllTweensWithTarget( Hero.Leader.transform );

		if( _sourceIsland != null )
		{
			// The island is hidden so only the flying leader is visible; PopOutAnimation's
			// completion handler shows it again.
			_sourceIsland.gameObject.SetActive( false );

			// Takes the island's world x and y but keeps the parent's z, so the leader stays at
			// the popup's depth.
			Hero.Leader.transform.position = new Vector3( _sourceIsland.transform.position.x, _sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z );
			// The island's world scale is divided by the parent's local scale axis by axis, so an
			// island scale of 2 under a parent scale of 4 gives 0.5.
			Hero.Leader.transform.localScale = new Vector3( _sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x, _sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y, _sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z );
		}
		else
		{
			Hero.Leader.transform.position = Vector3.zero;
			Hero.Leader.transform.localScale = Vector3.one * 0.5f;
		}
		Hero.Leader.gameObject.SetActive( true );

		// Then grow and settle to popup
		var islandTween = new GoTweenChain();
		islandTween.autoRemoveOnComplete = true;
		// The two steps take 0.25s in all: grow to 1.1 while moving to the local origin over
		// 0.15s, then settle to 1 over 0.1s.
		islandTween.append( new GoTween( Hero.Leader.transform, 0.15f, new GoTweenConfig()
			.scale( 1.1f )
			.localPosition( Vector3.zero )
			.setEaseType( GoEaseType.QuadIn ) ) );
		islandTween.append( new GoTween( Hero.Leader.transform, 0.1f, new GoTweenConfig()
			.scale( 1f )
			.localPosition( Vector3.zero )
			.setEaseType( GoEaseType.QuadOut ) ) );

		// Both chains are inserted at time 0, so the leader and the details move together.
		group.insert( 0f, islandTween );
		islandTween.setOnCompleteHandler( a =>
		{
			Hero.TrainingLevel.gameObject.SetActive( true );
			Hero.SquadBonus.gameObject.SetActive( true );
		} );

		// Slide the details in
		Go.killAllTweensWithTarget( Details.transform );
		var detailsTween = new GoTweenChain();
		detailsTween.autoRemoveOnComplete = true;
		// The details overshoot to x = -1 (-16 / 16) and then settle at 0.
		detailsTween.append( new GoTween( Details.transform, 0.15f, new GoTweenConfig()
			.localPosition( new Vector3( -16f / 16f, 0f, 0f ) )
			.setEaseType( GoEaseType.QuadIn ) ) );
		detailsTween.append( new GoTween( Details.transform, 0.1f, new GoTweenConfig()
			.localPosition( Vector3.zero )
			.setEaseType( GoEaseType.QuadOut ) ) );

		group.insert( 0, detailsTween );
        return group;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        var group = new GoTweenFlow();
		group.autoRemoveOnComplete = true;

		// Hide everything that uses an island
		Hero.TrainingLevel.gameObject.SetActive( false );
		Hero.SquadBonus.gameObject.SetActive( false );

		// Position the avatar over the hero
		Go.killAllTweensWithTarget( Hero.Leader.transform );
		var avatarTween = new GoTweenChain();
		avatarTween.autoRemoveOnComplete = true;

		bool hasIsland = _sourceIsland != null && _sourceIsland.transform != null;
		Vector3 position;
		Vector3 scale;

		if( hasIsland )
		{
			position = new Vector3( _sourceIsland.transform.position.x, _sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z );
			scale = new Vector3( _sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x, _sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y, _sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z );
		}
		else
		{
			position = Vector3.zero;
			scale = Vector3.one * 0.5f;
		}

		// When the leader lands it is hidden and the island is shown again in its place.
		avatarTween.setOnCompleteHandler( a =>
		{
			if( _sourceIsland != null )
				_sourceIsland.gameObject.SetActive( true );

			Hero.Leader.gameObject.SetActive( false );
		} );

		// The leader swells to 1.1 over 0.1s, then shrinks to the island's position and scale over
		// 0.15s.
		avatarTween.append( new GoTween( Hero.Leader.transform, 0.1f, new GoTweenConfig()
			.scale( 1.1f)
			.setEaseType( GoEaseType.QuadOut ) ) );
		avatarTween.append( new GoTween( Hero.Leader.transform, 0.15f, new GoTweenConfig()
			.scale( scale )
			.position( position )
			.setEaseType( GoEaseType.QuadInOut ) ) );

		group.insert( 0f, avatarTween );

		// Slide the details out
		Go.killAllTweensWithTarget( Details.transform );
		var detailsTween = new GoTweenChain();
		detailsTween.autoRemoveOnComplete = true;
		detailsTween.append( new GoTween( Details.transform, 0.1f, new GoTweenConfig()
			.localPosition( new Vector3( -16f / 16f, 0f, 0f ) )
			.setEaseType( GoEaseType.QuadOut ) ) );
		// The details end at x = 8, the same offset Init sets for the island case.
		detailsTween.append( new GoTween( Details.transform, 0.15f, new GoTweenConfig()
			.localPosition( new Vector3( 16f * 0.5f, 0f, 0f ) )
			.setEaseType( GoEaseType.QuadIn ) ) );

		group.insert( 0, detailsTween );
		return group;
    }

	private void Update()
	{
		if( _trainingTimeRemaining > 0f )
		{
			// Refresh runs when a whole-second boundary is crossed: at 5.3s with a 0.4s frame,
			// floor(4.9) = 4 is below floor(5.3) = 5.
			if( Mathf.Floor( _trainingTimeRemaining - Time.deltaTime ) < Mathf.Floor( _trainingTimeRemaining ) )
				Refresh();

			_trainingTimeRemaining -= Time.deltaTime;
		}
	}
	public void Refresh()
	{
		if( _task == null )
			return;

		_trainingTimeRemaining = Mathf.Max( _task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0f );

		FinishNowButton.SetActive( _trainingTimeRemaining > 0f );

		// At zero the popup hides itself, and the line above has already hidden the finish-now
		// button.
		if( _trainingTimeRemaining == 0f )
		{
			Hide();
		}
		else
		{
			LanviMex.Utils.ScreenUtil.ShowCountdown( TimeText, (long)_trainingTimeRemaining, LanviMex.Utils.LocalizationUtil.LocalizeUI( "Training Complete!" ), LanviMex.Utils.LocalizationUtil.LocalizeUI( "Time Remaining:" ) + " ", true, false );

			// The cost is zero while the tutorial is active; otherwise the store prices the
			// remaining seconds.
			FinishNowCost = Managers.Tutorial.IsActive ? 0 : Managers.Store.GetFinishNowCost( _trainingTimeRemaining );

			foreach( TMPro.TextMeshPro costText in CostTexts )
				costText.text = FinishNowCost.ToString();

			// The icons shift left for costs of two digits or more, so a cost of 9 puts them at x
			// 1.31 and a cost of 10 at x 1.15.
			foreach( Transform icon in CostIcons )
				icon.localPosition = new Vector3( FinishNowCost < 10 ? 1.31f : 1.15f, icon.localPosition.y, icon.localPosition.z );
		}
	}

	public void setOnFinishNow(System.Action<int> action)
	{
		_onFinishNow = action;
	}

	public void OnFinishNow()
	{
		if( _onFinishNow != null )
		{
			// Passes the task's Index to the callback, not the task itself.
			_onFinishNow( _task.Index );
		}
	}
}
