/*
 * Shows one node of a campaign map: its portrait, the boss mastery bar and star, a lock overlay,
 * and the path segments that join it to the node before it. Setting Picture, Mastery, IsLocked or
 * IsHidden restyles the sprites at once, and SetLocked and SetHidden each read the other's flag,
 * so their colors depend on both. Locking or unlocking also switches the PreviousNode's
 * OutPathSegments, so neighbouring nodes share their path visuals. The tween builders return GoKit
 * flows or chains for the caller to run, and they change state in begin and complete callbacks at
 * fixed times. Taps reach OnAction, which passes the mission and campaign IDs to a single stored
 * callback.
 */
using System.Collections;

using UnityEngine;

using LanviMex.Utils;

public class MapNodeView : MonoBehaviour {

	public tk2dSprite Frame;
	public tk2dSprite Portrait;
	public tk2dSprite BossProgressionBar;
	public tk2dSprite BossMasteryIcon;
	public Transform Node;
	public tk2dSprite NodeOverlay;
	public GameObject Lock;
	/// <summary>
	/// Segments on this node's side of the link from PreviousNode. They are shown only while the
	/// node is unlocked and a previous node exists.
	/// </summary>
	public tk2dSprite[] InPathSegments;
	/// <summary>
	/// Hidden in Awake. They appear when the next node unlocks and reaches them through its
	/// PreviousNode, or through ShowOutPathRoutine.
	/// </summary>
	public tk2dSprite[] OutPathSegments;
	public SkeletonAnimation NodeAnimation;

	/// <summary>
	/// Null for a node with no predecessor. In that case unlocking leaves InPathSegments hidden and
	/// touches no other node.
	/// </summary>
	public MapNodeView PreviousNode { get; set; }
	public bool IsFirstMissionInCampaign { get; set; }
	public int CampaignID { get; set; }
	public int MissionID { get; set; }

	private string _picture = string.Empty;
	public string Picture
	{
		get { return _picture; }
		set { SetPicture(value); }
	}

	private int _mastery;
	public int Mastery
	{
		get { return _mastery; }
		set { SetMastery(value); }
	}

	private bool _isLocked;
	public bool IsLocked
	{
		get { return _isLocked; }
		set { SetLocked(value); }
	}

	private bool _IsHidden;
	public bool IsHidden
	{
		get { return _IsHidden; }
		set { SetHidden(value); }
	}

	private void Awake() {
		// Out paths start hidden so that only an unlocked successor can reveal them.
		foreach (var segment in OutPathSegments)
			segment.gameObject.SetActive(false);
	}

	private void OnDestroy() { }

	#region Controller functions

	private void SetPicture(string picture) {
		_picture = picture;
		ScreenUtil.SetSprite(Portrait, picture, "placeholder_node");
	}

	/// <summary>
	/// Values 0 to 8 form three tiers of three steps. The value mod 3 picks bar prog00, prog01 or
	/// prog02, and the value div 3 picks star01 to star03. For example, 5 gives prog02 with star02.
	/// Negative values and values above 8 fall into the default branch.
	/// </summary>
	private void SetMastery(int mastery) {
		_mastery = mastery;
		// Bar, star and blue frame are reset on every call because the default branches may have
		// hidden them or swapped the frame.
		BossProgressionBar.gameObject.SetActive(true);
		BossMasteryIcon.gameObject.SetActive(true);
		Frame.SetSprite("btn_bossNode_blue");
	
		switch(_mastery)
		{
			case 0:
				BossProgressionBar.SetSprite("btn_bossNode_prog00");
			    BossMasteryIcon.SetSprite("icon_star01");
				break;
			case 1:
				BossProgressionBar.SetSprite("btn_bossNode_prog01");
			    BossMasteryIcon.SetSprite("icon_star01");
				break;
			case 2:
				BossProgressionBar.SetSprite("btn_bossNode_prog02");
			    BossMasteryIcon.SetSprite("icon_star01");
				break;

			case 3:
				BossProgressionBar.SetSprite("btn_bossNode_prog00");
			    BossMasteryIcon.SetSprite("icon_star02");
				break;
			case 4:
				BossProgressionBar.SetSprite("btn_bossNode_prog01");
			    BossMasteryIcon.SetSprite("icon_star02");
				break;
			case 5:
				BossProgressionBar.SetSprite("btn_bossNode_prog02");
			    BossMasteryIcon.SetSprite("icon_star02");
				break;

			case 6:
				BossProgressionBar.SetSprite("btn_bossNode_prog00");
			    BossMasteryIcon.SetSprite("icon_star03");
				break;
			case 7:
				BossProgressionBar.SetSprite("btn_bossNode_prog01");
			    BossMasteryIcon.SetSprite("icon_star03");
				break;
			case 8:
				BossProgressionBar.SetSprite("btn_bossNode_prog02");
			    BossMasteryIcon.SetSprite("icon_star03");
				break;

			default:
				// Read on each call. With Onyx enabled, 9 to 11 use star04, and 12 or above (or a
				// negative value) hides the bar and star and shows the onyx frame. Without it,
				// every such value shows the completed bar, star03 and the yellow frame.
				if(Managers.Player.ConfigData.OnyxMasteryEnabled)
				{
					switch(_mastery)
					{
						case 9:
							BossProgressionBar.SetSprite("btn_bossNode_prog00");
						    BossMasteryIcon.SetSprite("icon_star04");
							break;
						case 10:
							BossProgressionBar.SetSprite("btn_bossNode_prog01");
						    BossMasteryIcon.SetSprite("icon_star04");
							break;
						case 11:
							BossProgressionBar.SetSprite("btn_bossNode_prog02");
						    BossMasteryIcon.SetSprite("icon_star04");
							break;
						default:
							BossProgressionBar.gameObject.SetActive(false);
							BossMasteryIcon.gameObject.SetActive(false);
							Frame.SetSprite("btn_bossNode_onyx");
							break;
					}
				}
				else
				{
					BossProgressionBar.SetSprite("btn_bossNode_prog_complete");
				    BossMasteryIcon.SetSprite("icon_star03");
					Frame.SetSprite("btn_bossNode_yellow");
				}

				break;
		}
	}

	/// <summary>
	/// Colors are applied only while the node is not hidden, so a hidden node stays clear.
	/// SetHidden(false) later rebuilds the same colors from IsLocked.
	/// </summary>
	private void SetLocked(bool locked) {
		_isLocked = locked;
		if (locked == true) {
			if (IsHidden == false)
				NodeOverlay.color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
			// The lock object is activated even while hidden, but only its visibility changes
			// here. Its color is left alone.
			Lock.SetActive(true);
			if (IsHidden == false)
				Lock.GetComponent<tk2dSprite>().color = Color.gray;

			// A locked node hides both halves of the link to its predecessor: its own in-path and
			// the previous node's out-path.
			foreach (var segment in InPathSegments)
				segment.gameObject.SetActive(false);
			if (PreviousNode != null)
			foreach (var segment in PreviousNode.OutPathSegments)
				segment.gameObject.SetActive(false);
		}
		else {
			if (IsHidden == false)
				NodeOverlay.color = Color.clear;
			Lock.SetActive(false);

			foreach (var segment in InPathSegments)
				segment.gameObject.SetActive(PreviousNode != null);
			if (PreviousNode != null)
				foreach (var segment in PreviousNode.OutPathSegments)
					segment.gameObject.SetActive(true);
		}
	}

	private void SetHidden(bool hidden) {
		_IsHidden = hidden;

		// GetComponentsInChildren without the includeInactive flag skips inactive children, so an
		// inactive lock or path segment keeps its old color.
		var sprites = GetComponentsInChildren<tk2dSprite>();
		foreach (var spriteIt in sprites) {
			// The overlay and the lock keep their locked colors (black at alpha 0.6, and gray)
			// when shown. Every other sprite simply goes white or clear.
			if (spriteIt == NodeOverlay) {
				if (hidden == true)
					spriteIt.color = Color.clear;
				else
					spriteIt.color = IsLocked == true ? new Color(0.0f, 0.0f, 0.0f, 0.6f) : Color.clear;
			}
			else if (spriteIt == Lock.GetComponent<tk2dSprite>()) {
				if (hidden == true)
					spriteIt.color = Color.clear;
				else
					spriteIt.color = IsLocked == true ? Color.gray : Color.clear;
			}
			else
				spriteIt.color = hidden == true ? Color.clear : Color.white;
		}

		// Sliced and tiled sprites are separate tk2d sprite types, and the tk2dSprite query above
		// does not return them, so they are recolored in their own passes.
		var slicedSprites = GetComponentsInChildren<tk2dSlicedSprite>();
		foreach (var spriteIt in slicedSprites)
			spriteIt.color = hidden == true ? Color.clear : Color.white;

		var tiledSprites = GetComponentsInChildren<tk2dTiledSprite>();
		foreach (var spriteIt in tiledSprites)
			spriteIt.color = hidden == true ? Color.clear : Color.white;
	}

	#endregion

	#region Tween functions

	/// <summary>
	/// Every child base sprite fades to clear over the same 0.1 s. Colliders are disabled at the
	/// start so the node cannot be tapped mid-fade. At the end, IsHidden is set and the whole
	/// object is deactivated.
	/// </summary>
	public AbstractGoTween FadeOutTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();

		var tweenableSprites = GetComponentsInChildren<tk2dBaseSprite>();
		foreach (var sprite in tweenableSprites)
			tweenFlow.insert(0.0f, new GoTween(sprite, 0.1f, new GoTweenConfig().colorProp("color", Color.clear)));

		// Callbacks
		tweenFlow.setOnBeginHandler((tween) => {
			var boxColliders = GetComponentsInChildren<BoxCollider>();
			foreach (var collider in boxColliders)
				collider.enabled = false;
		});
		tweenFlow.setOnCompleteHandler((tween) => {
			IsHidden = true;
			gameObject.SetActive(false);
		});

		return tweenFlow;
	}

	public AbstractGoTween FadeInTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		// Target colors are fixed when the flow is built. The overlay aims for locked black or
		// clear based on IsLocked at that moment, and every other sprite, including the lock, aims
		// for white.
		var spritesToTween = GetComponentsInChildren<tk2dSprite>();
		foreach (var sprite in spritesToTween) {
			if (sprite == NodeOverlay)
				tweenFlow.insert(0.0f, new GoTween(sprite, 0.1f, new GoTweenConfig().colorProp("color", IsLocked == true ? new Color(0.0f, 0.0f, 0.0f, 0.6f) : Color.clear)));
			else
				tweenFlow.insert(0.0f, new GoTween(sprite, 0.1f, new GoTweenConfig().colorProp("color", Color.white)));
		}

		var slicedSpritesToTween = GetComponentsInChildren<tk2dSlicedSprite>();
		foreach (var sprite in slicedSpritesToTween)
			tweenFlow.insert(0.0f, new GoTween(sprite, 0.1f, new GoTweenConfig().colorProp("color", Color.white)));

		var tiledSpritesToTween = GetComponentsInChildren<tk2dTiledSprite>();
		foreach (var sprite in tiledSpritesToTween)
			tweenFlow.insert(0.0f, new GoTween(sprite, 0.1f, new GoTweenConfig().colorProp("color", Color.white)));

		// Callbacks
		tweenFlow.setOnBeginHandler((tween) => {
			var spritesToFade = GetComponentsInChildren<tk2dSprite>();
			foreach (var sprite in spritesToFade)
				sprite.color = Color.clear;

			var slicedSpritesToFade = GetComponentsInChildren<tk2dSlicedSprite>();
			foreach (var sprite in slicedSpritesToFade)
				sprite.color = Color.clear;

			var tiledSpritesToFade = GetComponentsInChildren<tk2dTiledSprite>();
			foreach (var sprite in tiledSpritesToFade)
				sprite.color = Color.clear;

			IsHidden = false;

			gameObject.SetActive(true);
		});
		tweenFlow.setOnCompleteHandler((tween) => {
			var boxColliders = GetComponentsInChildren<BoxCollider>();
			foreach (var collider in boxColliders)
				collider.enabled = true;
		});

		return tweenFlow;
	}

	/// <summary>
	/// Reveals segments one at a time, each growing from quarter scale to a scale of 1 over 0.1 s
	/// with a bounce. A new segment starts every 0.2 s, so 3 segments take 0.6 s. Run it with
	/// StartCoroutine.
	/// </summary>
	public IEnumerator ShowInPathRoutine() {
		foreach (var segment in InPathSegments)
			segment.gameObject.SetActive(false);
		foreach (var pathSegment in InPathSegments) {
			pathSegment.gameObject.SetActive(true);
			pathSegment.transform.localScale = 0.25f * Vector2.one;

			Go.addTween(new GoTween(pathSegment.transform, 0.1f, new GoTweenConfig().scale(1.0f).setEaseType(GoEaseType.BounceOut)));

			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Same reveal pattern as ShowInPathRoutine, applied to this node's out-path.
	/// </summary>
	public IEnumerator ShowOutPathRoutine() {
		foreach (var segment in OutPathSegments)
			segment.gameObject.SetActive(false);
		foreach (var pathSegment in OutPathSegments) {
			pathSegment.gameObject.SetActive(true);
			pathSegment.transform.localScale = 0.25f * Vector2.one;

			Go.addTween(new GoTween(pathSegment.transform, 0.1f, new GoTweenConfig().scale(1.0f).setEaseType(GoEaseType.BounceOut)));

			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Timeline: the lock hides and the breaking animation starts, the overlay goes to white over
	/// 0.3 s, and at 0.7 s it fades to clear with a camera shake. At 1.0 s IsLocked becomes false,
	/// which clears the overlay and shows both path halves.
	/// </summary>
	public IEnumerator UnlockRoutine() {
		// Canvases
		Lock.SetActive(false);

		// Animations
		StartCoroutine(ScreenUtil.Play(NodeAnimation, "Lock Breaking Center"));

		// Hide lock overlays 
		Go.addTween(new GoTween(NodeOverlay, 0.3f, new GoTweenConfig().colorProp("color", Color.white)));

		yield return new WaitForSeconds(0.7f);
		Go.addTween(new GoTween(NodeOverlay, 0.3f, new GoTweenConfig().colorProp("color", Color.clear)));
		Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.3f);

		yield return new WaitForSeconds(0.3f);
		IsLocked = false;
	}

	/// <summary>
	/// Builds a chain in order: the previous node's out-segments, then this node's in-segments,
	/// then the lock-breaking flow. Each segment takes 0.1 s plus a 0.1 s delay, so 2 out and 3 in
	/// segments take 1.0 s before the lock breaks.
	/// </summary>
	public AbstractGoTween UnlockTween() {
		// Hide OutPath of PreviousNode
		if (PreviousNode != null)
			foreach (var pathSegment in PreviousNode.OutPathSegments)
				pathSegment.gameObject.SetActive(false);
		// Hide InPath
		foreach (var pathSegment in InPathSegments)
			pathSegment.gameObject.SetActive(false);

		GoTweenChain tweenChain = new GoTweenChain();
		tweenChain.autoRemoveOnComplete = true;

		// Unlock path from PreviousNode
		if (PreviousNode != null) {
			for (int i = 0; i < PreviousNode.OutPathSegments.Length; i++) {
				// Copying into a per-iteration local gives each begin lambda its own segment
				// rather than a shared loop variable.
				var pathSegment = PreviousNode.OutPathSegments[i];
				// The target scale is the segment's current scale, captured at build time. The
				// begin handler then shrinks it to a quarter so it bounces back up. This relies on
				// the segments being at full scale when the tween is built.
				var showPathSegment = new GoTween(pathSegment.transform, 0.1f, new GoTweenConfig().scale(pathSegment.transform.localScale).setEaseType(GoEaseType.BounceInOut));
				showPathSegment.setOnBeginHandler((tween) => {
					pathSegment.transform.localScale = pathSegment.transform.localScale * 0.25f;
					pathSegment.gameObject.SetActive(true);
				});
				tweenChain.append(showPathSegment).appendDelay(0.1f);
			}
		}
		// Unlock InPath
		for (int i = 0; i < InPathSegments.Length; i++) {
			var pathSegment = InPathSegments[i];
			var showPathSegment = new GoTween(pathSegment.transform, 0.1f, new GoTweenConfig().scale(pathSegment.transform.localScale).setEaseType(GoEaseType.BounceInOut));
			showPathSegment.setOnBeginHandler((tween) => {
							pathSegment.transform.localScale = pathSegment.transform.localScale * 0.25f;
							pathSegment.gameObject.SetActive(true);
			});
			tweenChain.append(showPathSegment).appendDelay(0.1f);
		}

		// Show unlocking animation and hide lock overlays
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		// Animations
		tweenFlow.setOnBeginHandler((tween) => {
			// Canvases
			Lock.SetActive(false);

			StartCoroutine(ScreenUtil.Play(NodeAnimation, "Lock Breaking Center"));
		});

		// Shake
		var hideLockOverlay = new GoTween(NodeOverlay, 0.3f, new GoTweenConfig().colorProp("color", Color.white));
		var hideLock = new GoTween(NodeOverlay, 0.3f, new GoTweenConfig().colorProp("color", Color.clear));
		hideLock.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.3f);
		});

		// Within the flow, the overlay flashes white from 0 s and clears from 0.7 s. The camera
		// shake fires at that second step.
		tweenFlow.insert(0.0f, hideLockOverlay).insert(0.7f, hideLock);

		// Callbacks
		tweenChain.setOnBeginHandler((tween) => {
			// Forcing the locked look at the start hides the paths and darkens the node, so the
			// reveal always begins from a consistent state.
			IsLocked = true;
		});

		tweenChain.setOnCompleteHandler((tween) => {
			// Unlocking on completion shows every path segment. This line needs a parent
			// transform, and it also unlocks a parent MapCampaignView when one is present.
			IsLocked = false;
			if (transform.parent.GetComponent<MapCampaignView>() != null)
				transform.parent.GetComponent<MapCampaignView>().IsLocked = false;
		});

		tweenChain.append(tweenFlow);

		return tweenChain;
	}

	/// <summary>
	/// The node appears and ends up locked. At 0 s it is cleared and fades in, at 0.1 s the overlay
	/// flashes white, and at 0.5 s it clears with a shake. At 0.8 s the lock reappears gray over a
	/// black overlay at alpha 0.6, and completion sets IsLocked.
	/// </summary>
	public AbstractGoTween PopInTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		tweenFlow.setOnBeginHandler((tween) => {
			IsHidden = true;
			Lock.SetActive(false);
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "Nodes Pop Up"));
		});

		var hideLockOverlay = new GoTween(NodeOverlay, 0.2f, new GoTweenConfig().colorProp("color", Color.white));

		var hideLock = new GoTween(NodeOverlay, 0.3f, new GoTweenConfig().colorProp("color", Color.clear));
		hideLock.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
		});

		// The nested FadeInTween brings its own callbacks: it activates the object when it starts
		// and re-enables the colliders when it ends.
		tweenFlow.insert(0.0f, FadeInTween()).insert(0.1f, hideLockOverlay).insert(0.5f, hideLock);

		// Show lock
		GoTweenFlow lockTween = new GoTweenFlow();

		lockTween.autoRemoveOnComplete = true;
		lockTween.setOnBeginHandler((tween) => {
			Lock.SetActive(true);
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "1 Node Unlocked Center"));
		});
		lockTween.insert(0.0f, new GoTween(Lock.GetComponent<tk2dSprite>(), 0.1f, new GoTweenConfig().colorProp("color", Color.gray)));
		lockTween.insert(0.0f, new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", new Color(0.0f, 0.0f, 0.0f, 0.6f))));
		tweenFlow.insert(0.8f, lockTween);

		// Callbacks
		tweenFlow.setOnCompleteHandler((tween) => {
			IsLocked = true;
		});

		return tweenFlow;
	}

	/// <summary>
	/// Shows the full prog03 bar with the bronze star as the pose before the transition. SetMastery
	/// never uses prog03.
	/// </summary>
	public void SetStateBeforeMasteryBronzeToSilver() {
		BossProgressionBar.SetSprite("btn_bossNode_prog03");
		BossMasteryIcon.SetSprite("icon_star01");
	}

	/// <summary>
	/// The NodeOverlay tweens end at clear and act as timed callback carriers. At 0.55 s Mastery
	/// becomes 3 (prog00 with star02), and at 1.0 s the camera shakes.
	/// </summary>
	public AbstractGoTween MasteryBronzeToSilverTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		tweenFlow.setOnBeginHandler((tween) => {
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "1-Bronze to Silver"));
			Managers.Audio.PlaySound("Map/sfx_throwdown_boss-node-fill");
		});

		var sparklyFlare = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		sparklyFlare.setOnBeginHandler((tween) => {
			Mastery = 3;
		});
		var whiteFlash = new GoTween(NodeOverlay, 0.5f, new GoTweenConfig().colorProp("color", Color.clear));
		whiteFlash.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
		});

		tweenFlow.insert(0.55f, sparklyFlare).insert(1.0f, whiteFlash);

		return tweenFlow;
	}

	/// <summary>
	/// Full prog03 bar with the silver star, used before MasterySilverToGoldTween.
	/// </summary>
	public void SetStateBeforeMasterySilverToGold() {
		BossProgressionBar.SetSprite("btn_bossNode_prog03");
		BossMasteryIcon.SetSprite("icon_star02");
	}

	/// <summary>
	/// Same timing as the bronze-to-silver flow, but here Mastery jumps to 6, which gives prog00
	/// with star03.
	/// </summary>
	public AbstractGoTween MasterySilverToGoldTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		tweenFlow.setOnBeginHandler((tween) => {
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "2-Silver To Gold"));
			Managers.Audio.PlaySound("Map/sfx_throwdown_boss-node-fill");
		});

		var sparkleBurst = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		sparkleBurst.setOnBeginHandler((tween) => {
			Mastery = 6;
		});
		var whiteFlash = new GoTween(NodeOverlay, 0.5f, new GoTweenConfig().colorProp("color", Color.clear));
		whiteFlash.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
		});

		tweenFlow.insert(0.55f, sparkleBurst).insert(1.0f, whiteFlash);

		return tweenFlow;
	}

	/// <summary>
	/// Matches the look of Mastery 8: the prog02 bar with star03.
	/// </summary>
	public void SetStateBeforeMasteryGoldComplete() {
		BossProgressionBar.SetSprite("btn_bossNode_prog02");
		BossMasteryIcon.SetSprite("icon_star03");
	}
	
	/// <summary>
	/// At 1.45 s Mastery becomes 9. With Onyx enabled this shows prog00 with star04. Without it,
	/// the node shows the completed yellow frame.
	/// </summary>
	public AbstractGoTween MasteryGoldCompleteTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		tweenFlow.setOnBeginHandler((tween) => {
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "2-Silver To Gold"));
			Managers.Audio.PlaySound("Map/sfx_throwdown_boss-node-fill");
		});

		var sparkleBurst = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		sparkleBurst.setOnBeginHandler((tween) => {
		});
		var whiteFlash = new GoTween(NodeOverlay, 0.5f, new GoTweenConfig().colorProp("color", Color.clear));
		whiteFlash.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
		});

		var hideGold = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		hideGold.setOnBeginHandler((tween) => {
			Mastery = 9;
		});

		tweenFlow.insert(0.55f, sparkleBurst).insert(1.0f, whiteFlash).insert(1.45f, hideGold);

		return tweenFlow;
	}

    /// <summary>
    /// Full prog03 bar with the gold star, used before MasteryGoldToOnyxTween.
    /// </summary>
    public void SetStateBeforeMasteryGoldToOnyx()
    {
        BossProgressionBar.SetSprite("btn_bossNode_prog03");
        BossMasteryIcon.SetSprite("icon_star03");
    }

	/// <summary>
	/// Unlike the gold-complete flow, Mastery 9 is applied early, at 0.55 s. The shake follows at
	/// 1.0 s.
	/// </summary>
	public AbstractGoTween MasteryGoldToOnyxTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		tweenFlow.setOnBeginHandler((tween) => {
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "4-Gold To Onyx"));
			Managers.Audio.PlaySound("Map/sfx_throwdown_boss-node-fill");
		});

		var hideGold = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		hideGold.setOnBeginHandler((tween) => {
			Mastery = 9;
		});
        
        var whiteFlash = new GoTween(NodeOverlay, 0.5f, new GoTweenConfig().colorProp("color", Color.clear));
		whiteFlash.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
		});

		tweenFlow.insert(0.55f, hideGold).insert(1.0f, whiteFlash);

		return tweenFlow;
	}

	/// <summary>
	/// Matches the look of Mastery 11. It re-activates the bar and star and restores the blue
	/// frame, in case an earlier value above 11 had hidden them.
	/// </summary>
	public void SetStateBeforeMasteryOnyxComplete()
	{
		BossProgressionBar.gameObject.SetActive(true);
		BossMasteryIcon.gameObject.SetActive(true);
		Frame.SetSprite("btn_bossNode_blue");
		BossProgressionBar.SetSprite("btn_bossNode_prog02");
		BossMasteryIcon.SetSprite("icon_star04");
	}

	public AbstractGoTween MasteryOnyxCompleteTween() {
		GoTweenFlow tweenFlow = new GoTweenFlow();
		tweenFlow.autoRemoveOnComplete = true;

		tweenFlow.setOnBeginHandler((tween) => {
			StartCoroutine(ScreenUtil.Play(NodeAnimation, "Onyx To Final Form"));
			Managers.Audio.PlaySound("Map/sfx_onyx_star");
		});

		var sparkleBurst = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		sparkleBurst.setOnBeginHandler((tween) => {
		});
		var whiteFlash = new GoTween(NodeOverlay, 0.5f, new GoTweenConfig().colorProp("color", Color.clear));
		whiteFlash.setOnBeginHandler((tween) => {
			Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
		});
        
        var hideOnyx = new GoTween(NodeOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
		hideOnyx.setOnBeginHandler((tween) => {
			Mastery = 12;
		});

		// The shake and the switch to Mastery 12 both start at 1.9 s. With Onyx enabled, 12 hides
		// the bar and star and shows the onyx frame.
		tweenFlow.insert(0.55f, sparkleBurst).insert(1.9f, whiteFlash).insert(1.9f, hideOnyx);

		return tweenFlow;
	}

	#endregion

	#region Node location functionality

	/// <summary>
	/// Holds one callback at a time. SetOnAction replaces any earlier callback rather than adding
	/// to it.
	/// </summary>
	private System.Action<int, int> _OnAction;

	public void SetOnAction(System.Action<int, int> callback) {
		_OnAction = callback;
	}

	public void OnAction() {
		if (_OnAction != null)
			_OnAction(MissionID, CampaignID);
	}

	#endregion
}
