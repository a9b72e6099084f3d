/*
 * Shows one mission reward with its lock. With V2 false, it shows one card and picks bronze,
 * silver or gold lock animations from the reward's minimum level. With V2 true, it shows either an
 * ItemView or pooled card views for the quantity, plus a lock and a star row. The IsLocked setter
 * toggles the lock sprite and turns the card 180 degrees about Y, and UnlockTween animates the
 * change to unlocked.
 */
using System;
using TMPro;
using UnityEngine;

public class MissionReward : MonoBehaviour
{
	public Transform CardContainer;
	public tk2dSpriteAnimator LockSprite;
	public PrefabProxy CardProxy;

	public bool V2 = false;
	public PrefabProxy[] CardProxys;
	public TextMeshPro CardCountText;

	//variables related to the Reward listing
    public GameObject Lock; 
	public tk2dSprite[] Stars;
	public ItemView ItemView;
	
	/// <summary>
	/// Set only by the two-argument initialize. SetLocked plays lockAnimName and UnlockTween plays
	/// unlockAnimName.
	/// </summary>
	private bool _locked = false;
	private string lockAnimName;
	private string unlockAnimName;

	// ------------------------ Properties ------------------------

	public CardViewFull CardSprite
	{
		get; private set;
	}

	public CardViewFull[] CardSprites
	{
		get; private set;
	}

	public bool IsLocked
	{
		get { return _locked; }
		set { SetLocked(value); }
	}

	public ServiceMissionRewardData model
	{
		get; private set;
	}
	
	// ------------------------ API ------------------------

	public void initialize(ServiceMissionRewardData data, int level, bool levelLocked)
	{
		// In the non-V2 path, the reward counts as locked while MinLevel is at least level.
		if (!V2)
		{
			initialize(data, data.MinLevel >= level);
			return;
		}

		model = data;
			
		if (data.Type == "item")
		{
			ItemView.gameObject.SetActive(true);
			CardContainer.gameObject.SetActive(false);
			ItemView.initialize(data.Value);
			ItemView.SetOnShowInfo(x => Managers.Popup.Message(x.Description));
		}
		else
		{
			ItemView.gameObject.SetActive(false);
			CardContainer.gameObject.SetActive(true);

			// Card views are created once and reused; the count text is set for each reward.
			if(CardSprites == null)
            {
                // The pool is filled on the first call only. CardSprite points at its first view
                // so SetLocked and UnlockTween have a target.
                CardSprites = new CardViewFull[CardProxys.Length];
                for(int i = 0; i < CardSprites.Length; i++)
                {
                    CardSprites[i] = CardProxys[i].LoadPrefab().GetComponent<CardViewFull>();
                }
                CardSprite = CardSprites[0];
			}
			CardCountText.text = data.Quantity.ToString(); 
			
            for(int i = 0; i < CardSprites.Length; i++)
            {
                // Shows one view per unit of quantity: quantity 2 with 3 views shows 2. A larger
                // quantity shows every view, while the text still gives the full count.
                if(i < data.Quantity)
                {
                    CardSprites[i].gameObject.SetActive(true);
                    CardSprites[i].initialize(new ServiceCardData(data.Value, 1), CardView.CardStatus.offScreen);
                }
                else
                {
                    CardSprites[i].gameObject.SetActive(false);
                }
            }
		}

		// Lock level display
		if (levelLocked == true)
		{
			Lock.gameObject.SetActive(level <= data.MinLevel);

			// Star display logic
			int minLevelRank = Mathf.Min(3, (data.MinLevel - 1) / Stars.Length);
			// Stars come in tiers of Stars.Length levels, capped at tier 3, and the tier also
			// picks the sprite. With 3 stars, MinLevel 5 and level 6: tier 1, starLevel 4, sprite
			// icon_star02; stars 0 and 1 are white (4 and 5 are below 6) and star 2 is gray.
			int starLevel = minLevelRank * Stars.Length + 1;

			string newSpriteName = "icon_star0" + (minLevelRank + 1);

			for(int i = 0; i < Stars.Length; i++)
			{
				Stars[i].gameObject.SetActive(true);

				Stars[i].SetSprite(newSpriteName);

				if (starLevel + i < level)
				{
					Stars[i].color = Color.white;
				}
				else
				{
					Stars[i].color = Color.gray;
				}
			}
		}
		else
		{
			Lock.gameObject.SetActive(false);
			Array.ForEach (Stars, x => x.gameObject.SetActive (false));
		}
	}

	public void initialize(ServiceMissionRewardData data, bool locked)
	{
		model = data;

		// The card view is loaded from its proxy once and reused on later calls.
		if(CardProxy != null && CardSprite == null)
		{
			CardSprite = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		CardSprite.initialize(new ServiceCardData(data.Value, 1), CardView.CardStatus.offScreen);

		// MinLevel 0 to 3 gives bronze, 4 to 6 silver, 7 to 9 gold, and anything else bronze.
		switch(model.MinLevel)
        {
	        case 0:
	        case 1:
	        case 2:
	        case 3:
	            lockAnimName = "bronze_lock_idle";
	            unlockAnimName = "bronze_lock_explode";
	            break;
	        case 4:
	        case 5:
	        case 6:
	            lockAnimName = "silver_lock_idle";
	            unlockAnimName = "silver_lock_explode";
	            break;
	        case 7:
	        case 8:
	        case 9:
	            lockAnimName = "gold_lock_idle";
	            unlockAnimName = "gold_lock_explode";
	            break;
	        default:
	            lockAnimName = "bronze_lock_idle";
	            unlockAnimName = "bronze_lock_explode";
	            break;
        }

		// Runs after the names are set, because SetLocked plays lockAnimName.
		IsLocked = locked;
	}

	public AbstractGoTween UnlockTween()
	{
		// Two chains start together at time 0: a container scale shake lasting 1.15 s in total,
		// and a card fade to white over 0.65 s followed by a fade to clear over 0.15 s.
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;

		//Shake
        GoTween transformScaleOriginal = new GoTween(CardContainer.transform, 0.65f, new GoTweenConfig().scale(0.375f * 1.06f).setEaseType(GoEaseType.Linear));
        // Turns the card back to rotation 0 at the end of the first 0.65 s step.
        transformScaleOriginal.setOnCompleteHandler(a => CardSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0)));
        GoTween bg1Up = new GoTween(CardContainer.transform, 0.15f, new GoTweenConfig().scale(0.25f * 1.2f).setEaseType(GoEaseType.QuadIn));
        GoTween bg2Down = new GoTween(CardContainer.transform, 0.1f, new GoTweenConfig().scale(0.375f * 1.1f).setEaseType(GoEaseType.QuadOut));
        GoTween bg3Up = new GoTween(CardContainer.transform, 0.075f, new GoTweenConfig().scale(0.25f * 1.35f).setEaseType(GoEaseType.QuadIn));
        GoTween bg4Down = new GoTween(CardContainer.transform, 0.075f, new GoTweenConfig().scale(0.375f * 1.03f).setEaseType(GoEaseType.QuadOut));
        GoTween finalPopUp = new GoTween(CardContainer.transform, 0.1f, new GoTweenConfig().scale(0.375f).setEaseType(GoEaseType.QuadInOut));
        GoTweenChain bgShakesChain = new GoTweenChain();
        bgShakesChain.autoRemoveOnComplete = true;
        bgShakesChain.append(transformScaleOriginal).append(bg1Up).append(bg2Down).append(bg3Up).append(bg4Down).append(finalPopUp);
        flow.insert(0, bgShakesChain);

		//FadeShow
        GoTween fadeInTween = new GoTween(CardSprite, 0.65f, new GoTweenConfig().colorProp("color", Color.white).setEaseType(GoEaseType.Linear));
        GoTween fadeOutTween = new GoTween(CardSprite, 0.15f, new GoTweenConfig().colorProp("color", Color.clear).setEaseType(GoEaseType.Linear));
        GoTweenChain contentFadeChain = new GoTweenChain();
        contentFadeChain.autoRemoveOnComplete = true;
        contentFadeChain.append(fadeInTween).append(fadeOutTween);
        flow.insert(0, contentFadeChain);

		flow.setOnBeginHandler(a =>
			{
				// Setting IsLocked plays the idle animation, so the explode animation must come
				// after it to take over.
				IsLocked = true;
				LockSprite.Play(unlockAnimName);
			});

		flow.setOnCompleteHandler(a =>
			{
				IsLocked = false;
			});
		return flow;
	}

	// ------------------------ LOCK ------------------------

	private void SetLocked(bool locked)
	{
		// Locked turns the card 180 degrees about Y; unlocked returns it to 0.
		_locked = locked;

		LockSprite.gameObject.SetActive(_locked);
		LockSprite.Play(lockAnimName);

		// Card flip
		CardSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, _locked ? 180 : 0, 0));
	}
}
