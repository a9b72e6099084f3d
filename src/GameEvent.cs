/*
 * String constants, each holding exactly the text of its own identifier, so every name maps to a
 * distinct key. Because they are const, their text is copied into any compiled code that reads
 * them, so changing a value requires rebuilding that code, while renaming an identifier alone
 * leaves the matching string unchanged. The names cluster by area: loading and scenes, network,
 * store and in-app purchase, achievements, guild, combat, screens, tutorial, prompts and card
 * inventory.
 */
using UnityEngine;
public static class GameEvent
{
	public const string VIEW_READY = "VIEW_READY";
	public const string LOADING_EVENT = "LOADING_EVENT";
	public const string SCENE_READY = "SCENE_READY";
	public const string BUNDLE_LOADED = "BUNDLE_LOADED";
	/// <summary>
	/// NETWORK_SLOW and NETWORK_NORMAL are two separate keys, not one key carrying a flag.
	/// </summary>
	public const string NETWORK_SLOW = "NETWORK_SLOW";
	public const string NETWORK_NORMAL = "NETWORK_NORMAL";
	public const string LOCALIZATION_UPDATED = "LOCALIZATION_UPDATED";
	/// <summary>
	/// DISPLAY_SHOP and DISPLAY_STORE_ITEM differ from SHOP_PROMPT and STORE_PURCHASE further down,
	/// and each is its own string.
	/// </summary>
	public const string DISPLAY_SHOP = "DISPLAY_SHOP";
	public const string DISPLAY_STORE_ITEM = "DISPLAY_STORE_ITEM";
	public const string EVENTS_UPDATED = "EVENTS_UPDATED";
	public const string COMBO_INVENTORY_UPDATED = "COMBO_INVENTORY_UPDATED";
	public const string SHOW_CARD_INFO = "SHOW_CARD_INFO";
	public const string CARD_INVENTORY_UPDATED = "CARD_INVENTORY_UPDATED";
	public const string DECK_UPDATED = "DECK_UPDATED";
	public const string NEW_DECK_ADDED = "NEW_DECK_ADDED";
	public const string ACTIVE_DECK_UPDATED = "ACTIVE_DECK_UPDATED";
	public const string NEW_UNITS_RECEIVED = "NEW_UNITS_RECEIVED";
	/// <summary>
	/// ACHIEVEMENTS_UPDATED, ACHIEVEMENTS_COMPLETED and ACHIEVEMENT_PROGRESS_UPDATED differ in
	/// plural and suffix, so refer to the identifier instead of retyping the text.
	/// </summary>
	public const string ACHIEVEMENTS_UPDATED = "ACHIEVEMENTS_UPDATED";
	public const string ACHIEVEMENTS_COMPLETED = "ACHIEVEMENTS_COMPLETED";
	public const string NEW_ACHIEVEMENT_RECEIVED = "NEW_ACHIEVEMENT_RECEIVED";
	public const string ACHIEVEMENT_PROGRESS_UPDATED = "ACHIEVEMENT_PROGRESS_UPDATED";
	public const string DISPLAY_ACHIEVEMENTS_POPUP = "DISPLAY_ACHIEVEMENTS_POPUP";
	public const string DISPLAY_MULTI_QUEST = "DISPLAY_MULTI_QUEST";
	public const string DISPLAY_ACHIEVEMENT_DETAILS = "DISPLAY_ACHIEVEMENT_DETAILS";
	public const string MY_GUILD_UPDATED = "MY_GUILD_UPDATED";
	public const string NEW_GUILD_ACTIVITY = "NEW_GUILD_ACTIVITY";
	/// <summary>
	/// REQUEST and UPDATED share the CHARACTER_TOKEN_ prefix but are distinct strings.
	/// </summary>
	public const string CHARACTER_TOKEN_REQUEST = "CHARACTER_TOKEN_REQUEST";
	public const string CHARACTER_TOKEN_UPDATED = "CHARACTER_TOKEN_UPDATED";
	public const string SHOW_GUILD_POPUP = "SHOW_GUILD_POPUP";
	/// <summary>
	/// STORE_ and IAP_ keys form separate sets, and IAP_PURCHASE_SUCCESS and IAP_PURCHASE_FAILED
	/// split the outcome into two keys.
	/// </summary>
	public const string STORE_PURCHASE = "STORE_PURCHASE";
	public const string STORE_ITEMS_UPDATED = "STORE_ITEMS_UPDATED";
	public const string IAP_ITEMS_UPDATED = "IAP_ITEMS_UPDATED";
	public const string IAP_PURCHASE_SUCCESS = "IAP_PURCHASE_SUCCESS";
	public const string IAP_PURCHASE_FAILED = "IAP_PURCHASE_FAILED";
	public const string IAP_INITIALIZED = "IAP_INITIALIZED";
	public const string PLAYER_CURRENCY_UPDATED = "PLAYER_CURRENCY_UPDATED";
	public const string BACK_BUTTON_PRESSED = "BACK_BUTTON_PRESSED";
	/// <summary>
	/// POPUP_SHOWN and POPUP_HIDDEN are also distinct from POPUP_PROMPT below.
	/// </summary>
	public const string POPUP_SHOWN = "POPUP_SHOWN";
	public const string POPUP_HIDDEN = "POPUP_HIDDEN";
	public const string COMBAT_STARTED = "COMBAT_STARTED";
	public const string COMBAT_UPDATED = "COMBAT_UPDATED";
	/// <summary>
	/// The combat card keys differ only in their last word, so one wrong word selects another key.
	/// </summary>
	public const string COMBAT_CARD_UNSELECTED = "COMBAT_CARD_UNSELECTED";
	public const string COMBAT_CARD_SELECTED = "COMBAT_CARD_SELECTED";
	public const string COMBAT_CARD_PICKED = "COMBAT_CARD_PICKED";
	public const string COMBAT_COMBO_SELECTED = "COMBAT_COMBO_SELECTED";
	public const string COMBAT_CARD_PLAY = "COMBAT_CARD_PLAY";
	public const string COMBAT_WON = "COMBAT_WON";
	public const string PLAYER_SETTING_UPDATED = "PLAYER_SETTING_UPDATED";
	public const string PLAYER_DATA_UPDATED = "PLAYER_DATA_UPDATED";
	public const string HUNTING_RIVALS_UPDATED = "HUNTING_RIVALS_UPDATED";
	public const string REFRESH_OPPONENT_CONFIRMATION = "REFRESH_OPPONENT_CONFIRMATION";
	public const string NEW_REPORTS_AVAILABLE = "NEW_REPORTS_AVAILABLE";
	public const string SPECIAL_EVENT_AVAILABLE = "SPECIAL_EVENT_AVAILABLE";
	/// <summary>
	/// The four SCREEN_ keys cover navigating away, loaded, and transition in and out, each as a
	/// separate string.
	/// </summary>
	public const string SCREEN_NAVIGATING_AWAY = "SCREEN_NAVIGATING_AWAY";
	public const string SCREEN_LOADED = "SCREEN_LOADED";
	public const string SCREEN_TRANSITION_IN = "SCREEN_TRANSITION_IN";
	public const string SCREEN_TRANSITION_OUT = "SCREEN_TRANSITION_OUT";
	public const string INITIAL_DATA_UPDATED = "INITIAL_DATA_UPDATED";
	public const string VERSION_UPDATED = "VERSION_UPDATED";
	/// <summary>
	/// TUTORIAL_ACTIVATED and TUTORIAL_DEACTIVATED are paired opposites among four tutorial keys.
	/// </summary>
	public const string TUTORIAL_EVENT = "TUTORIAL_EVENT";
	public const string TUTORIAL_ACTION = "TUTORIAL_ACTION";
	public const string TUTORIAL_ACTIVATED = "TUTORIAL_ACTIVATED";
	public const string TUTORIAL_DEACTIVATED = "TUTORIAL_DEACTIVATED";
	public const string ITEM_INVENTORY_UPDATED = "ITEM_INVENTORY_UPDATED";
	/// <summary>
	/// Each prompt key ends in _PROMPT; REFRESH_OPPONENT_CONFIRMATION above does not follow this
	/// suffix.
	/// </summary>
	public const string POPUP_PROMPT = "POPUP_PROMPT";
	public const string ARENA_PROMPT = "ARENA_PROMPT";
	public const string SHOP_PROMPT = "SHOP_PROMPT";
	public const string UPGRADE_PROMPT = "UPGRADE_PROMPT";
	public const string RESEARCH_PROMPT = "RESEARCH_PROMPT";
	public const string EDIT_DECK_PROMPT = "EDIT_DECK_PROMPT";
	public const string PVP_FIGHT_PROMPT = "PVP_FIGHT_PROMPT";
	public const string RATE_US_PROMPT = "RATE_US_PROMPT";
	public const string MAP_SCROLL_TO_CAMPAIGN = "MAP_SCROLL_TO_CAMPAIGN";
	public const string DISPLAY_KONG_PANEL = "DISPLAY_KONG_PANEL";
	/// <summary>
	/// The REMOVE_, ADD_ and UPDATE_ card keys each have a MYTHICS_ twin below, while
	/// CARD_INVENTORY_UPDATED and REFRESH_CARD_INVENTORY are yet other strings, so pick the
	/// inventory explicitly.
	/// </summary>
	public const string REMOVE_CARD_FROM_INVENTORY = "REMOVE_CARD_FROM_INVENTORY";
	public const string ADD_CARD_TO_INVENTORY = "ADD_CARD_TO_INVENTORY";
	public const string UPDATE_CARD_IN_INVENTORY = "UPDATE_CARD_IN_INVENTORY";
	public const string REFRESH_CARD_INVENTORY = "REFRESH_CARD_INVENTORY";
	/// <summary>
	/// Salvage points have a deduct key and an add key, while hard currency has only a deduct key
	/// here.
	/// </summary>
	public const string DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE = "DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE";
	public const string ADD_SALVAGE_POINTS_FOR_RECYCLE = "ADD_SALVAGE_POINTS_FOR_RECYCLE";
	public const string DEDUCT_HARD_CURRENCY_FOR_CARD_UPGRADE = "DEDUCT_HARD_CURRENCY_FOR_CARD_UPGRADE";
	public const string REMOVE_CARD_FROM_MYTHICS_INVENTORY = "REMOVE_CARD_FROM_MYTHICS_INVENTORY";
	public const string ADD_CARD_TO_MYTHICS_INVENTORY = "ADD_CARD_TO_MYTHICS_INVENTORY";
	public const string UPDATE_CARD_IN_MYTHICS_INVENTORY = "UPDATE_CARD_IN_MYTHICS_INVENTORY";
	public const string SHOW_INVENTORY_POPUP = "SHOW_INVENTORY_POPUP";
	public const string SHOW_CHALLENGES = "SHOW_CHALLENGES";
	public const string SHOW_AD_CRATE = "SHOW_AD_CRATE";
	/// <summary>
	/// UPDATE_GUILD_WAR_STATUS and GUILD_WAR_STATUS_UPDATED use the same words in a different order
	/// and are distinct keys.
	/// </summary>
	public const string UPDATE_GUILD_WAR_STATUS = "UPDATE_GUILD_WAR_STATUS";
	public const string GUILD_WAR_STATUS_UPDATED = "GUILD_WAR_STATUS_UPDATED";
	public const string GO_TO_GUILD_WAR = "GO_TO_GUILD_WAR";
	public const string REFRESH_CARD_SCROLLER_DISPLAY = "REFRESH_CARD_SCROLLER_DISPLAY";
	public const string MAILBOX_UPDATED = "MAILBOX_UPDATED";
	/// <summary>
	/// Siege keys mirror the guild war naming, with two status-style keys and a GO_TO_ key.
	/// </summary>
	public const string GUILD_SIEGE_STATUS_UPDATED = "GUILD_SIEGE_STATUS_UPDATED";
	public const string GUILD_SIEGE_HISTORY_UPDATED = "GUILD_SIEGE_HISTORY_UPDATED";
	public const string GO_TO_GUILD_SIEGE = "GO_TO_GUILD_SIEGE";
	public const string HERO_TRAINING_UPDATED = "HERO_TRAINING_UPDATED";
}
