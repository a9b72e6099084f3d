/// <summary>
/// Collects sound effect and music clip paths as string constants, grouped by screen or feature,
/// with the first path segment naming a folder such as Store, Combat or UI. Because these are
/// const, each value is copied into referencing code at compile time, so a changed path takes
/// effect elsewhere only after that code is recompiled.
/// </summary>
public class AudioConsts {
	//Store
	public const string SOUND_OUT_OF_CURRENCY = "Store/lanvimex_out_of_coins_gems";
	public const string SOUND_REWARD_ITEM = "Store/lanvimex_reveal_reward";
	public const string SOUND_CARD_OPENING_COMMON = "Store/lanvimex_pack_open_common";
	public const string SOUND_CARD_OPENING_RARE = "Store/lanvimex_pack_open_rare";
	public const string SOUND_CARD_OPENING_EPIC = "Store/lanvimex_pack_open_epic";
	public const string SOUND_CARD_OPENING_LEGENDARY = "Store/lanvimex_pack_open_legendary";
	public const string SOUND_PACK_OPENING = "Store/lanvimex_pack_open_intro";
    
	//PVP
	public const string SOUND_REFRESH_OPPONENT = "PvP/lanvimex_refresh_opponent";
	public const string SOUND_HERO_UNLOCK = "PvP/sfx_throwdown_hero-unlock";

	//Upgrade Recycle
	public const string SOUND_UPGRADE_CARD = "UpgradeRecycle/lanvimex_upgrade";
	public const string SOUND_RECYCLE_CARD = "UpgradeRecycle/lanvimex_recycle";
	public const string SOUND_FUSION_CARD = "UpgradeRecycle/sfx_throwdown_fusion";
	public const string SOUND_MYTHIC_CRAFT = "UpgradeRecycle/sfx_throwdown_mythic_crafting";
	public const string SOUND_MYTHIC_UPGRADE = "UpgradeRecycle/sfx_throwdown_mythic_upgrade";
	public const string SOUND_STONE_CONVERSION = "UpgradeRecycle/sfx_throwdown_rocks_to_shards";

	//Research
	public const string SOUND_RESEARCH_START = "Research/lanvimex_start_research";
	public const string SOUND_RESEARCH_FINISH = "Research/lanvimex_finish_research";
	public const string SOUND_RESEARCH_REVEAL = "Research/lanvimex_discover_rarity_combo";
    
	//Campaign
	public const string SOUND_SWIPE_CAMPAIGN = "Map/lanvimex_swipe_through_levels";
	public const string SOUND_ISLAND_UNLOCK = "Map/lanvimex_adventure_world_unlock";
	public const string SOUND_NODE_UNLOCK = "Map/lanvimex_adventure_level_unlock";
	public const string SOUND_MASTERY_COMPLETED = "Map/sfx_throwdown_boss-node-fill";
	public const string SOUND_ONYX_COMPLETED = "Map/sfx_onyx_star";

	//Cliff
	public const string SOUND_CLIFF_MOVE = "GuildWar/SFX_island_move";
	public const string SOUND_CLIFF_EXPLOSION_1 = "GuildWar/SFX_explosion1";
	public const string SOUND_CLIFF_EXPLOSION_2 = "GuildWar/SFX_explosion2";
	public const string SOUND_GUILD_WAR_MATCH_START = "GuildWar/stg_kongregate_throwdown_battle_start";

	//Combat
	public const string SOUND_ATTACK = "Combat/lanvimex_card_take_damage";
	public const string SOUND_COMBO = "Combat/lanvimex_card_combine";
	/// <summary>
	/// The four drop clips use capitalised file names, unlike the lower-case names around them.
	/// </summary>
	public const string SOUND_EPIC_DROP = "Combat/Epic_Drop";
	public const string SOUND_SUPER_RARE_DROP = "Combat/Super_Rare_Drop";
	public const string SOUND_RARE_DROP = "Combat/Rare_Drop";
	public const string SOUND_BASIC_DROP = "Combat/Basic_Drop";
	public const string SOUND_DEAL_CARDS = "Combat/lanvimex_dealing_cards";
	public const string SOUND_COMBO_MENU = "Combat/lanvimex_combo_menu";
	public const string SOUND_SELECT_CARD = "Combat/lanvimex_select_card";
	public const string SOUND_PLAY_CARD = "Combat/lanvimex_play_card";
	public const string SOUND_CARD_DESTROY = "Combat/sfx_throwdown_destroy-card";
	public const string SOUND_LEADER_DAMAGED = "Combat/lanvimex_leader_take_damage";
	public const string SOUND_LEADER_HEAL = "Combat/lanvimex_leader_gains_health";
	public const string SOUND_OPPONENT_FLIP = "Combat/lanvimex_card_opponent_flip";
	/// <summary>
	/// Skill clips are named after their skills. Barrier and bodyguard each have both an appear
	/// clip and a hit clip, jab has plain, barrier and bodyguard variants, and give is split into
	/// actor, projectile throw and landing clips.
	/// </summary>
	public const string SOUND_SKILL_PUNCH = "Combat/lanvimex_strike";
	public const string SOUND_SKILL_CRIPPLE = "Combat/lanvimex_cripple";
	public const string SOUND_SKILL_BOMB = "Combat/lanvimex_bomb";
	public const string SOUND_SKILL_FART = "Combat/lanvimex_fart";
	public const string SOUND_SKILL_POKE = "Combat/lanvimex_poke";
	public const string SOUND_SKILL_PAYBACK = "Combat/sfx_throwdown_payback";
	public const string SOUND_SKILL_BLOCK = "Combat/sfx_throwdown_sturdy_appear";
	public const string SOUND_SKILL_ENERGIZE = "Combat/lanvimex_energize";
	public const string SOUND_SKILL_HEAL = "Combat/lanvimex_heal";
	public const string SOUND_SKILL_LEECH = "Combat/lanvimex_leech";
	public const string SOUND_SKILL_INSPIRE = "Combat/lanvimex_inspire";
	public const string SOUND_SKILL_SLOW = "Combat/lanvimex_slow";
	public const string SOUND_SKILL_BARRIER = "Combat/lanvimex_barrier";
	public const string SOUND_SKILL_BARRIER_BLOCK = "Combat/sfx_shield_card_hit";
	public const string SOUND_SKILL_CHARGE = "Combat/lanvimex_charge";
	public const string SOUND_SKILL_JAB_BODYGUARD = "Combat/lanvimex_jab_bodyguard";
	public const string SOUND_SKILL_JAB_BARRIER = "Combat/lanvimex_jab_barrier";
	public const string SOUND_SKILL_JAB = "Combat/lanvimex_jab";
	public const string SOUND_SKILL_RALLY = "Combat/lanvimex_rally";
	public const string SOUND_SKILL_STURDY = "Combat/lanvimex_sturdy";
	public const string SOUND_SKILL_GIVE_ACTOR = "Combat/sfx_give_actor";
	public const string SOUND_SKILL_GIVE_PROJECTILE = "Combat/sfx_give_projectile_throw";
	public const string SOUND_SKILL_GIVE_TARGET = "Combat/sfx_give_projectile_land";
	public const string SOUND_SKILL_HIJACK = "Combat/sfx_hijack";
	public const string SOUND_SKILL_BODYGUARD = "Combat/sfx_bodyguard_up";
	public const string SOUND_SKILL_BODYGUARD_BLOCK = "Combat/sfx_bodyguard_impact";
	/// <summary>
	/// Three numbered explosion variants for a defeat sequence.
	/// </summary>
	public const string SOUND_DEFEAT_EXPLOSION1 = "Combat/sfx_throwdown_defeat-explosions1";
	public const string SOUND_DEFEAT_EXPLOSION2 = "Combat/sfx_throwdown_defeat-explosions2";
	public const string SOUND_DEFEAT_EXPLOSION3 = "Combat/sfx_throwdown_defeat-explosions3";
	/// <summary>
	/// Victory and defeat are listed under Combat but point into the Music folder.
	/// </summary>
	public const string SOUND_VICTORY = "Music/stg_kongregate_lanvimex_win";
	public const string SOUND_DEFEAT = "Music/stg_kongregate_lanvimex_lose";

	//Generic
	public const string SOUND_BUTTON_TAP = "UI/lanvimex_button_tap";
	public const string SOUND_SCREEN_CHANGE = "UI/lanvimex_screen_change";
	public const string SOUND_POPUP_OPEN = "UI/lanvimex_popup_open";
	public const string SOUND_POPUP_CLOSE = "UI/lanvimex_popup_close";
	public const string SOUND_SWIPE = "UI/lanvimex_swipe";
	public const string SOUND_QUEST_PROGRESS = "UI/lanvimex_quest_progress";
	public const string SOUND_QUEST_COMPLETE = "UI/lanvimex_quest_complete";
	public const string SOUND_CRATE_OPEN = "UI/lanvimex_crate_open";
	public const string SOUND_CRATE_OPEN_INTRO = "UI/lanvimex_crate_open_intro";
	public const string SOUND_DECK_SCROLL = "UI/lanvimex_deck_scroll";
	public const string SOUND_CLOUD_ENTER = "UI/sfx_throwdown_cloud-transition_open";
	public const string SOUND_CLOUD_LEAVE = "UI/sfx_throwdown_cloud-transition_close";

	//Tutorial
	public const string SOUND_IP_INTRO = "Tutorial/lanvimex_reveal_enemy_appear";
	public const string SOUND_SELECT_HERO = "Tutorial/lanvimex_tutorial_select_character_slide_in";
	public const string SOUND_CHARACTER_SLIDE_IN = "Tutorial/lanvimex_tutorial_character_slide_in";
	public const string SOUND_BOUNCING_ARROW = "Tutorial/lanvimex_tutorial_help_arrow";

	/// <summary>
	/// The intro video's track sits in the Tutorial folder, set apart from the other tutorial
	/// clips.
	/// </summary>
	public const string SOUND_INTRO_VIDEO = "Tutorial/lanvimex_intro";
}
