/*
 * Plays the leader unlock celebration. Init fills the title with the card name and shows the
 * island locked. OnShow starts a routine that plays the Spine animation, reveals the continue
 * button and hides the popup two seconds later. Events fired by the animation remove the lock and
 * unlock the island.
 */
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

using DorvaDex;

public class LeaderUnlockPopup : Popup 
{
	public TMPro.TextMeshPro Title;
	public GameObject ContinueButton;

	public LeaderIsland Island;

	public GameObject Lock;

	public SkeletonAnimation UnlockAnimation;

	public LeaderUnlockPopup Init( Card c, int l )
	{
		base.Init();

		ShowSound = string.Empty;
		HideSound = string.Empty;

		string titleText = LocalizationUtil.LocalizeMessage( "You Unlocked {x}!", "Leader Unlocked Message" );
		titleText = titleText.Replace( "{x}", c.Name );
		Title.text = titleText;
		Island.Init( c, l, 0 );
		Island.IsLocked = true;

		// Spine events drive the lock removal and the unlock, so both happen in step with the
		// animation.
		UnlockAnimation.state.Event += HandleSpineEvent;

		return this;
	}

    public override void OnShow()
    {
		base.OnShow();
        ContinueButton.SetActive( false );
        StartCoroutine( ShowRoutine() );
    }

	public System.Collections.IEnumerator ShowRoutine()
	{
		// The delayed sound is started but not awaited, so it overlaps the animation.
		StartCoroutine( Managers.Audio.PlaySoundWithDelay( "PvP/sfx_throwdown_hero-unlock", false, 0.52f ) );

		// Play Spine animation, then activate the button and hide after 2s
		yield return StartCoroutine( ScreenUtil.Play( UnlockAnimation, "Fanfare or Alert around the Leader Unlock Moment", 0) );

		ContinueButton.SetActive( true );
		yield return new WaitForSeconds( 2f );
		Hide();
	}

	/// <summary>
	/// Event names other than the two below are ignored.
	/// </summary>
	private void HandleSpineEvent( Spine.AnimationState state, int trackIndex, Spine.Event e )
	{
		switch( e.Data.Name )
		{
			case "Lock Explosion":
				Lock.SetActive( false );
				break;
			case "Lightning_Beam":
				Island.IsLocked = false;
				StartCoroutine( Island.ShowExpression( LeaderIsland.Expression.victory, 2f ) );
				break;
		}
	}
}
