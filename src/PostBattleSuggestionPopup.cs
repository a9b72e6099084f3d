/*
 * Builds a post-battle hint popup from an action name. Init fills five lists of localized
 * character lines, then chooses a message, a random character line, a speaker sprite and an island
 * offset for that action, and labels every action button with the action's localized name.
 * Pressing the button runs OnAction, which fires the caller's callback and then hides the popup
 * unless it was created with DontHideOnAction.
 */
using UnityEngine;
using System;
using TMPro;
using System.Collections.Generic;
using LanviMex.Utils;

public class PostBattleSuggestionPopup : Popup {

	public tk2dUIItem ActionButton;

	public TextMeshPro CharacterText;
	public TextMeshPro Message;
	public TextMeshPro[] ActionTexts;
	public Transform Island;

	public tk2dSprite Speaker;
	public tk2dSlicedSprite Panel;
	public tk2dUILayout Frame;

	/// <summary>
	/// One list per action. initCharacterText fills all five, and Init indexes them with the same
	/// random number.
	/// </summary>
	private List<string> _shop = new List<string>();
	private List<string> _arena = new List<string>();
	private List<string> _upgrade = new List<string>();
	private List<string> _research = new List<string>();
	private List<string> _editdeck = new List<string>();

	private Action<PostBattleSuggestionPopup> _OnAction;

	private bool DontHideOnAction;

	/// <summary>
	/// The Action string picks the switch case and also builds the button label key "UI Text/" +
	/// Action, with the raw name as the fallback text. A name matching no case leaves Message and
	/// CharacterText unchanged and passes an empty sprite name to SetSprite.
	/// </summary>
	public PostBattleSuggestionPopup Init(string Action, bool DontHideOnAction = false)
	{
		// base.Init runs first so the popup's defaults are in place before this method fills in
		// the text.
		base.Init();

		initCharacterText();

		// With integer arguments Random.Range excludes the upper bound, so the index is 0, 1, 2 or
		// 3 and always falls inside the lists filled just above.
		int integer = UnityEngine.Random.Range(0, 4);
		string spriteName = string.Empty;

		// The default island position is set before the switch, so the Shop case's raised position
		// (-4.75 instead of -5.75) never carries over into a later Init.
		Island.localPosition = new Vector3(-1.6f, -5.75f, -0.1f);

		switch (Action)
		{
		case "Shop":
			Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Message", "You have enough coins to buy a pack of cards. Visit the shop to add to your deck.");
			CharacterText.text = _shop[integer];
			spriteName = "tina_dialog";
			Island.localPosition = new Vector3(-1.6f, -4.75f, -0.1f);
			break;
		case "Arena":
			Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Message", "You're out of energy, but you can always try your luck in the arena!");
			CharacterText.text = _arena[integer];
			spriteName = "peter_dialog";
			break;
		case "Upgrade":
			Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Message", "You can upgrade your cards to make them more powerful. Give it a try!");
			CharacterText.text = _upgrade[integer];
			spriteName = "stan_victory_dialog";
			break;
		case "Research":
			Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Research Message", "You have research pods available. Go and research a powerful combo!");
			CharacterText.text = _research[integer];
			spriteName = "bender_dialog";
			break;
		case "Edit Deck":
			Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Message", "Your deck could use a tune up. Stop by and choose which of your cards you would like to play with.");
			CharacterText.text = _editdeck[integer];
			spriteName = "stan_victory_dialog";
			break;
		}

		// Every label in ActionTexts gets the same text, so all copies of the button caption stay
		// in sync.
		foreach (TextMeshPro text in ActionTexts)
		{
			text.text = LocalizationUtil.getLocalizedString("UI Text/" + Action, Action);
		}

		Speaker.SetSprite(spriteName);
		// OnAction is attached to the button's click event; this is the only route from the button
		// into the callback and hide logic.
		ActionButton.OnClick += OnAction;
		this.DontHideOnAction = DontHideOnAction;

		return this;
	}

	/// <summary>
	/// Each call appends five localized lines to every list. Init calls it before indexing, so the
	/// lists are never empty when read.
	/// </summary>
	private void initCharacterText()
	{
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 1 Text", "Hey, why don't you turn around and buy some cards? I promise I won't look at your butt."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 2 Text", "Come on and buy some new cards already, I want to see if you get Jimmy Jr."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 3 Text", "There's nothing more romantic than buying cards."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 4 Text", "While you're buying cards, I'll be down here on the floor dying."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 5 Text", "Uuuuuhhhhhh. You could buy some cards or something."));

		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 1 Text", "...Or we could kill all humans."));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 2 Text", "Do it, or you're boned."));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 3 Text", "Get to work, skintube. I've got drinking to do."));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 4 Text", "Oh - Your - God!"));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 5 Text", "I'll bend, you blend."));

		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 1 Text", "I just took a look at your cards along side Hayley's resume and they're both as limp as Steve's wrists. Not gonna get the job done."));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 2 Text", "There comes a time in every card's life when they need to juice. That time for you is now. Upgrade your cards, sissy."));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 3 Text", "You're not packing heat you're packing lukewarm garbage!"));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 4 Text", "Sack up, sissyboy!  It's time to become a man!  Now let's see those nuts drop!"));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 5 Text", "Get these cards out of my sight until they can bench press their body weight!"));

		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 1 Text", "Are you chicken? Huh? Get it? I fight a chicken all the time. I'm quite famous for it, I really shouldn't have to explain this to you."));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 2 Text", "Two men enter! One man leaves! Metaphorically."));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 3 Text", "What we do in the arena echoes in eternity!"));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 4 Text", "I want you to hit me as hard as you can. Just not in the face...or body."));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 5 Text", "Ready your breakfast and eat hearty! For tonight we fight with cards!"));

		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 1 Text", "A strong deck is like propane. Beautiful, efficient, and clean burning."));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 2 Text", "Damn it, this deck just ain't right."));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 3 Text", "Stop being so gol dang immature and clean up your deck!"));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 4 Text", "If you're gonna keep talkin' the talk you need to start walkin' the walk."));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 5 Text", "If you're gonna do something wrong, then do it right!"));
	}

	public void setOnAction(Action<PostBattleSuggestionPopup> callback) { _OnAction = callback; }

	/// <summary>
	/// The callback runs before Hide, so it can still read the popup's state. With DontHideOnAction
	/// set, the popup stays open and the callback decides what happens next.
	/// </summary>
	public void OnAction()
	{
		if (_OnAction != null) _OnAction(this);

		if (!DontHideOnAction) Hide();
	}
}
