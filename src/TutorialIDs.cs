/*
 * Numeric tutorial IDs that TutorialManager.CheckBreakingTutorials maps to the game progress that
 * counts each one as complete.
 */
using UnityEngine;

public class TutorialIDs
{
	public const int INTRO_TUTORIAL_ID = 1;
	public const int FIRST_COMBAT_TUTORIAL_ID = 2;
	public const int QUEST_TUTORIAL_ID = 3;
	public const int BOB_BATTLE_TUTORIAL_ID = 10001;
	public const int FUTURAMA_BATTLE_TUTORIAL_ID = 20001;
	public const int AMERICAN_DAD_BATTLE_TUTORIAL_ID = 30001;
	public const int FAMILY_GUY_BATTLE_TUTORIAL_ID = 40001;
	public const int KING_OF_THE_HILL_BATTLE_TUTORIAL_ID = 50001;

} // end TutorialIDs
