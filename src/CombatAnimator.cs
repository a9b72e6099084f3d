/*
 * Plays the combat visuals for one skill action on the board and applies the card stat changes the
 * action reports, all timed by the player's combat speed setting. PlaySkillEffect is the entry
 * point. It finds a SkillAnimation by skill ID in the table built in Awake, scrolls to the actor
 * and plays the actor effect. For each target it then launches a projectile, target and keyword
 * effects and a delayed StatusChange, adding their times into a running total so they play in
 * order even though they start in parallel. StatusChange writes the new values into each card's
 * ICombatEntity, shows floating +/- numbers and starts death fades. Waits go through CombatWait or
 * CombatTime, and tweens carry one shared ID so OnCombatSpeedUpdated can retime them while they
 * run.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.Linq;
using LanviMex.Utils;

public class CombatAnimator : MonoBehaviour
{
	#region Classnames
	/// <summary>
	/// One configurable visual: Delay is how long to wait before spawning Prefab, Sound plays at
	/// spawn and EndSound at teardown, and Duration is how long the loop animation runs. In
	/// PlaySkillEffect, WaitForAnimation is read only for the actor effect, where it decides
	/// whether the target loop waits for that effect to finish.
	/// </summary>
	[System.Serializable]
	public class Effect
	{
		public GameObject Prefab;
		public string Sound;
		public string EndSound;
		public float Duration;
		public float Delay;
		public bool WaitForAnimation = true;
	}

	/// <summary>
	/// Ties one or more skill IDs to a set of effects. TargetEffect2 replaces TargetEffect for
	/// non-opponent targets when it has a prefab, and BarrierTargetEffect replaces it for "pierce"
	/// on a target with barrier. Type adds a shared keyword effect, and StatusChangeDelay is added
	/// before stat changes are applied.
	/// </summary>
	[System.Serializable]
	public class SkillAnimation
	{
		public string[] SkillIDs;
		public Effect ActorEffect;
		public Effect ProjectileEffect;
		public Effect TargetEffect;
		public Effect TargetEffect2;
		public Effect BarrierTargetEffect;
		public EffectType Type;
		public bool RotateProjectile = true;
		public bool PulseActor = true;
		public bool PulseTarget = true;
		public bool IsScreenEffect;
		public float StatusChangeDelay;
	}

	/// <summary>
	/// Chooses which of the six shared Effect fields PlaySkillEffect also plays on each target;
	/// none adds nothing.
	/// </summary>
	public enum EffectType
	{
		none = 0,
		health_buff = 1,
		health_debuff = 2,
		attack_buff = 3,
		attack_debuff = 4,
		positive_effect = 5,
		negative_effect = 6,
	}

	/// <summary>
	/// A GoTween that starts at the current combat speed and carries the shared ID, so
	/// OnCombatSpeedUpdated retimes it later.
	/// </summary>
	public class CombatGoTween : GoTween
	{
		public CombatGoTween(object target, float duration, GoTweenConfig config, System.Action<AbstractGoTween> onComplete = null) : base(target, duration, config, onComplete)
		{
			this.timeScale = Managers.Player.CombatSpeedSetting;
			this.id = BATTLE_SPEED_CONTROLLED_TWEEN_ID;
		}
	}
	#endregion


	#region Static
	/// <summary>
	/// Z depths given to card effects, projectiles, status displays and attacks.
	/// </summary>
	public const float CARD_EFFECT_Z = -2f;
	public const float CARD_EFFECT_PROJECTILE_Z = -2.5f;
	public const float CARD_EFFECT_STATUS_Z = -2.5f;
	public const float CARD_ATTACK_Z = -3;
	/// <summary>
	/// Tag found by OnCombatSpeedUpdated through Go.tweensWithId; any tween carrying it is retimed
	/// when the speed changes.
	/// </summary>
	private const int BATTLE_SPEED_CONTROLLED_TWEEN_ID = 8888;

	/// <summary>
	/// Only an Animator on the object itself is sped up, not ones on children; callers set particle
	/// speeds separately.
	/// </summary>
	public static void ApplySpeed(GameObject obj)
	{
		if(obj.GetComponent<Animator>() != null)
			obj.GetComponent<Animator>().speed = Managers.Player.CombatSpeedSetting;
	}

	/// <summary>
	/// Pushes the current speed setting into every tagged tween that is running or paused; tweens
	/// in other states are left as they are.
	/// </summary>
	public static void OnCombatSpeedUpdated()
	{
		List<AbstractGoTween> controlledTweens = Go.tweensWithId(CombatAnimator.BATTLE_SPEED_CONTROLLED_TWEEN_ID);

		if (controlledTweens != null) {
			foreach (AbstractGoTween tween in controlledTweens) {
				if(tween.state == GoTweenState.Running || tween.state == GoTweenState.Paused)
					tween.timeScale = Managers.Player.CombatSpeedSetting;
			}
		}
	}

	/// <summary>
	/// Turns combat seconds into a real wait, e.g. 1s at speed 2 waits 0.5s.
	/// </summary>
	public static WaitForSeconds CombatWait(float seconds)
	{
		return new WaitForSeconds(seconds /  Managers.Player.CombatSpeedSetting);
	}

	public static float CombatTime(float seconds)
	{
		return seconds / Managers.Player.CombatSpeedSetting;
	}

	/// <summary>
	/// Tags a tween in place and returns it so calls can chain, as in UpdateTween(chain).play().
	/// </summary>
	public static AbstractGoTween UpdateTween(AbstractGoTween tween)
	{
		tween.timeScale = Managers.Player.CombatSpeedSetting;
		tween.id = CombatAnimator.BATTLE_SPEED_CONTROLLED_TWEEN_ID;

		return tween;
	}
	#endregion

	#region Unity
	public BoardView Board;

	public Transform CardsContainer;
	public Transform ScreenEffectContainer;

	public GameObject HealthStatusDisplayPrefab;
	public GameObject AttackStatusDisplayPrefab;
	public GameObject CardDeathPrefab;

	public Effect HealthBuffEffect;
	public Effect HealthDebuffEffect;
	public Effect AttackBuffEffect;
	public Effect AttackDebuffEffect;
	public Effect PositiveEffect;
	public Effect NegativeEffect;

	public SkillAnimation[] SkillEffects;

	/// <summary>
	/// Built in Awake from SkillEffects; each skill ID maps to the entry that lists it.
	/// </summary>
	private Dictionary<string, SkillAnimation> skillEffectsByID;
	#endregion


	#region Methods

	#region Unity
	/// <summary>
	/// When two entries list the same skill ID, the later entry in SkillEffects wins, because each
	/// assignment overwrites the earlier one.
	/// </summary>
	private void Awake()
	{
		skillEffectsByID = new Dictionary<string, SkillAnimation>();
		foreach (var skillEffect in SkillEffects)
		{
			foreach (var id in skillEffect.SkillIDs)
			{
				skillEffectsByID[id] = skillEffect;
			}
		}
	}
	#endregion

	#region Coroutines
	/// <summary>
	/// Exits with no visuals when Value is negative, the actor card is not on the board, or the
	/// skill has no animation. In those cases no StatusChange is started here either, so the card
	/// values stay unchanged.
	/// </summary>
	public IEnumerator PlaySkillEffect(ServiceCombatActionData action)
	{
		if(action.Value < 0)
			yield break;

		GameObject actor = Board.GetCardByUID(action.CardUID);

		if(actor == null)
			yield break;

		// Skills with no registered animation return null here and are handled by the early exit
		// below.
		SkillAnimation skillAnim = skillEffectsByID.ContainsKey(action.SkillID) ? skillEffectsByID[action.SkillID] : null;

		if(skillAnim == null)
			yield break;

		// scroll to the correct part of the board
		yield return StartCoroutine(Board.ScrollBoardToCard(actor));

		// Apply base class skill effects for actor
		if(skillAnim.PulseActor)
			StartCoroutine(PulseCard(skillAnim.ActorEffect.Delay, actor));

		// Wait if it's specified that they should wait
		if(skillAnim.ActorEffect.WaitForAnimation)
		{
			// Blocking here holds back every target until the actor effect's delay, start
			// animation and loop duration have passed. The else branch runs the same effect
			// without waiting.
			yield return StartCoroutine(
				CardEffect(
					actor, 
					skillAnim.ActorEffect.Prefab,
					skillAnim.ActorEffect.Delay,
					skillAnim.ActorEffect.Duration,
					skillAnim.IsScreenEffect,
					skillAnim.ActorEffect.Sound,
					skillAnim.ActorEffect.EndSound
				)
			);
		}
		else
		{
			StartCoroutine(
				CardEffect(
					actor,
					skillAnim.ActorEffect.Prefab,
					skillAnim.ActorEffect.Delay,
					skillAnim.ActorEffect.Duration,
					skillAnim.IsScreenEffect,
					skillAnim.ActorEffect.Sound,
					skillAnim.ActorEffect.EndSound
				)
			);
		}

		// Loop through all targets
		for(int i = 0; i < action.Targets.Count; i++)
		{
			// Running total, in combat seconds, of what has been scheduled for this target:
			// projectile flight, pulse, target effect and keyword delay. Later effects and the
			// StatusChange use it as their delay so they follow in sequence.
			float animDuration = 0f;
			int TargetUID = action.Targets[i];
			GameObject target = Board.GetCardByUID(TargetUID);

			if(target == null)
				continue;

			bool is_opponent = Board.IsOpponent(target);

			// A projectile is only sent when the target is not the caster and the skill defines a
			// projectile prefab.
			if(action.CardUID != TargetUID && skillAnim.ProjectileEffect.Prefab != null)
			{
				// Only the first target waits for ProjectileEffect.Delay; later projectiles fire
				// right after the previous target's wait.
				if (i == 0) // wait for first projectile
				{
					yield return CombatWait(skillAnim.ProjectileEffect.Delay);
				}

				var projectile = ProjectileTween(
					actor, 
					target, 
					skillAnim.ProjectileEffect.Prefab,
					skillAnim.RotateProjectile,
					skillAnim.ProjectileEffect.Sound,
					skillAnim.ProjectileEffect.EndSound
				);

				projectile.play();

				// Time spent scrolling is taken off the flight time, since the projectile keeps
				// flying while the board scrolls. For example, a 0.8s flight with a 0.3s scroll
				// adds 0.5s to animDuration.
				float timeBeforeBoardScroll = Time.time;

				// if just one target, then scroll to it.  It is already scrolled to for the below effect, but do it here too for a one-target check
				if (action.Targets.Count == 1)
				{
					yield return StartCoroutine(Board.ScrollBoardToCard(target));
				}

				float boardScrollDuration = (Time.time - timeBeforeBoardScroll);
				animDuration += (projectile.duration - boardScrollDuration);
			}

			// Friendly targets use the second target effect when one is set
			Effect targetEffect = !is_opponent && skillAnim.TargetEffect2.Prefab != null ? skillAnim.TargetEffect2 : skillAnim.TargetEffect;

			// Does this targeted thingy have to not be the caster?
			if(action.CardUID != TargetUID)
			{
				// The pulse starts at the target effect's own delay, and 0.5s is reserved for it
				// in the running total.
				if(skillAnim.PulseTarget)
				{
					StartCoroutine(PulseCard(targetEffect.Delay, target));
					animDuration += 0.5f;
				}

				// Damage-dealing effects, for example, have to do a check for the barrier status to know when to play a shielding effect.
				if (action.SkillID == "pierce")
				{
					// Barrier is read before this action's StatusChange runs, so it holds the
					// value from before the hit.
					int barrier = target.GetComponent<ICombatEntity>().GetCombatStatus("barrier", string.Empty);

					if (barrier > 0)
					{
						targetEffect = skillAnim.BarrierTargetEffect;
					}
				}
				// Delayed by the running total plus its own delay, so it starts after the
				// projectile and pulse.
				StartCoroutine(
					CardEffect(
						target,
						targetEffect.Prefab,
						animDuration + targetEffect.Delay,
						targetEffect.Duration, 
						false, 
						targetEffect.Sound,
						targetEffect.EndSound
					)
				);
				// Example: 0.8s flight with no scroll plus 0.5s pulse gives 1.3. A target effect
				// with Delay 0.2 and Duration 1 then starts at 1.5, and the total becomes 2.5.
				animDuration += targetEffect.Delay + targetEffect.Duration;
			}

			// Keywords can decide what do to special to the target
			switch(skillAnim.Type)
			{
			case EffectType.none:
				// do nothing
				break;
			case EffectType.health_buff:
				StartCoroutine(
					CardEffect(
						target,
						HealthBuffEffect.Prefab,
						animDuration + HealthBuffEffect.Delay,
						HealthBuffEffect.Duration,
						false, 
						HealthBuffEffect.Sound, 
						null
					)
				);
				animDuration += HealthBuffEffect.Delay;
				break;
			case EffectType.health_debuff:
				StartCoroutine(
					CardEffect(
						target, 
						HealthDebuffEffect.Prefab, 
						animDuration + HealthDebuffEffect.Delay, 
						HealthDebuffEffect.Duration, 
						false, 
						HealthDebuffEffect.Sound, 
						null
					)
				);
				animDuration += HealthDebuffEffect.Delay;
				break;
			case EffectType.attack_buff:
				StartCoroutine(
					CardEffect(
						target, 
						AttackBuffEffect.Prefab, 
						animDuration + AttackBuffEffect.Delay, 
						AttackBuffEffect.Duration, 
						false, 
						AttackBuffEffect.Sound, 
						null
					)
				);
				animDuration += AttackBuffEffect.Delay;
				break;
			case EffectType.attack_debuff:
				StartCoroutine(
					CardEffect(
						target, 
						AttackDebuffEffect.Prefab, 
						animDuration + AttackDebuffEffect.Delay, 
						AttackDebuffEffect.Duration, 
						false, 
						AttackDebuffEffect.Sound, 
						null
					)
				);
				animDuration += AttackDebuffEffect.Delay;
				break;
			case EffectType.positive_effect:
				StartCoroutine(
					CardEffect(
						target, 
						PositiveEffect.Prefab, 
						animDuration + PositiveEffect.Delay, 
						PositiveEffect.Duration, 
						false, 
						PositiveEffect.Sound, 
						null
					)
				);
				animDuration += PositiveEffect.Delay;
				break;
			case EffectType.negative_effect:
				StartCoroutine(
					CardEffect(
						target, 
						NegativeEffect.Prefab, 
						animDuration + NegativeEffect.Delay, 
						NegativeEffect.Duration, 
						false, 
						NegativeEffect.Sound, 
						null
					)
				);
				animDuration += NegativeEffect.Delay;
				break;
			}

			// StartCoroutine's are nested so that everything is applied in parallel instead of sequentially
			StartCoroutine(
				StatusChange(
					action, 
					animDuration + skillAnim.StatusChangeDelay, 
					TargetUID, 
					null
				)
			);
				
			// The last target waits the full total. Earlier targets wait 0.5s less (not below 0),
			// or a flat 0.2s when AllSkillsAreInstant is set, so the next target's animation
			// overlaps. Example: a total of 2.5 over three targets waits 2.0, 2.0 and then 2.5.
			yield return CombatWait(
				i == action.Targets.Count - 1 ? 
					animDuration : 
					(Managers.Player.ConfigData.AllSkillsAreInstant ? 0.2f : Mathf.Max(animDuration - 0.5f, 0))
			);
		}

		// apply the remaining status changes of cards that were not targets
		yield return StartCoroutine(
			StatusChange(
				action, 
				skillAnim.StatusChangeDelay, 
				0, 
				action.Targets
			)
		);
	}



	/// <summary>
	/// Scales the card up 1.3x over 0.2s and back over 0.2s, then snaps it to the base scale after
	/// 0.21s so tween rounding leaves no drift.
	/// </summary>
	private IEnumerator PulseCard(float delay, GameObject card)
	{
		yield return CombatWait(delay);

		float pulseScale = 1.3f;

		Vector3 startScale = Vector3.one * ((card.GetComponent<CardViewFull>() == null) ? 1f : 0.5f); // magic
		// Resetting first means an overlapping pulse starts from the base scale and not from a
		// scale that is already enlarged.
		card.transform.localScale = startScale;
		Go.addTween(new GoTween(card.transform, 0.2f, new GoTweenConfig().scale(startScale*pulseScale, false).setEaseType(GoEaseType.QuadOut)));

		yield return CombatWait(0.2f);
		Go.addTween(new GoTween(card.transform, 0.2f, new GoTweenConfig().scale(startScale, false).setEaseType(GoEaseType.QuadInOut)));

		yield return CombatWait(0.21f);
		card.transform.localScale = startScale;
	}

	#endregion

	#region Tweens and Tween Values
	/// <summary>
	/// Builds the projectile flight but does not start it; the caller calls play(). The wrapper
	/// object stays inactive under CardsContainer until the flow begins. The begin handler then
	/// shows it and moves it under the target's parent, and the complete handler tears it down.
	/// </summary>
	private AbstractGoTween ProjectileTween(
		GameObject source, 
		GameObject target, 
		GameObject projectilePrefab, 
		bool rotate = false, 
		string sound = null, 
		string endSound = null)
	{
		// The empty wrapper carries the path motion, so the prefab instance keeps its own local
		// offset and rotation.
		GameObject projectile = new GameObject();    
		projectile.name = "Projectile " + source.name + " -> " + target.name;

		GameObject go = GameObject.Instantiate(projectilePrefab) as GameObject;
		ApplySpeed(go);

		go.transform.SetParent(projectile.transform, false);
		go.transform.localPosition = Vector3.zero;

		if(rotate)
		{
			// With rotation on, the prefab is turned -90 degrees about y inside the wrapper.
			go.transform.localEulerAngles = new Vector3(
				go.transform.localEulerAngles.x,
				go.transform.localEulerAngles.y-90f,
				go.transform.localEulerAngles.z
			);
		}
		projectile.SetActive(false);
		projectile.transform.SetParent(CardsContainer, true);

		Fader projectileFader = go.GetComponent<Fader>();
		SkeletonAnimation skeletonAnimation = go.GetComponentInChildren<SkeletonAnimation>();
		Animator animator = go.GetComponentInChildren<Animator>();

		GoTweenFlow ProjectileTween = new GoTweenFlow();

		Vector3 startPos = new Vector3(source.transform.position.x, source.transform.position.y, CARD_EFFECT_PROJECTILE_Z);
		Vector3 endPos = new Vector3(target.transform.position.x, target.transform.position.y, CARD_EFFECT_PROJECTILE_Z);

		bool isOpponent = Board.IsOpponent(source);
		bool isLeader = Board.IsLeader(target);
		float distance = (endPos - startPos).magnitude;
		float projectileSpeed = 5f;
		// Flight time is the distance divided by 5, held between 0.5 and 1s. A distance of 3.5
		// gives 0.7s, 1 gives 0.5s and 8 gives 1s.
		float projectileDuration = Mathf.Min(Mathf.Max(distance / projectileSpeed, 0.5f), 1f);
		float halfwayX;
		float halfwayY;

		// On the same row the arc bends vertically: up when the source is an opponent, down
		// otherwise, by half the distance but at least 0.5. Start (0,0) to (4,0) for a player card
		// gives a peak at (2,-2). Otherwise it bends sideways: start (2,0) to (0,4) gives about
		// (4.24,2).
		if(startPos.y == endPos.y)
		{
			halfwayX = (endPos.x - startPos.x) / 2;
			halfwayY = (isOpponent ? 1 : -1) * Mathf.Max(distance * 0.5f, 0.5f);
		}
		else
		{
			halfwayX = (startPos.x > endPos.x ? 1 : -1) * Mathf.Max(distance * 0.5f, 0.5f);
			halfwayY = (endPos.y - startPos.y) / 2;
		}
		Vector3 peakPos = new Vector3(
			startPos.x + halfwayX,
			startPos.y + halfwayY, 
			startPos.z
		);

		// Path is different for leaders and their UI cards
		PositionPathTweenProperty path;
		// Leader paths use world-space points and drive world position. Other paths convert the
		// points into CardsContainer's local space, since the wrapper is its child here, and drive
		// localPosition.
		if(isLeader)
		{
			Vector3[] points = new Vector3[] {startPos, peakPos, endPos};
			path = new PositionPathTweenProperty(
				new GoSpline(points),
				false,
				false,
				rotate ? GoLookAtType.NextNode : GoLookAtType.None
			);
		}
		else
		{
			Vector3[] points = new Vector3[] {
				projectile.transform.parent.InverseTransformPoint(startPos), 
				projectile.transform.parent.InverseTransformPoint(peakPos), 
				projectile.transform.parent.InverseTransformPoint(endPos)
			};
			path = new PositionPathTweenProperty(
				new GoSpline(points),
				false,
				true,
				rotate ? GoLookAtType.NextNode : GoLookAtType.None
			);
		}

		GoTween SplineTween = new GoTween(
			projectile.transform, 
			projectileDuration,
			new GoTweenConfig()
				.addTweenProperty(path)
				.setEaseType(GoEaseType.QuadIn)
		);

		// The flow holds this single tween at time 0; the begin and complete handlers are attached
		// to the flow.
		ProjectileTween.insert(0f, SplineTween);

		// Runs when the flow starts. It plays the sound, matches particle speed to the combat
		// speed and shows and places the projectile. It then plays a fade-in or a start animation;
		// if there is neither, the projectile grows from 0.4 to full size over half the flight.
		ProjectileTween.setOnBeginHandler((a) =>
		{
			bool has_start_animation = false;

			if(sound != null)
				Managers.Audio.PlaySound(sound);

			// Adjust playback speed used for start animation playback speed
			var particleSystems = go.transform.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSystems.Length; ++i)
			{
				var particleSystem = particleSystems[i];
				particleSystem.playbackSpeed = Managers.Player.CombatSpeedSetting;
			}

			projectile.SetActive(true);
			projectile.transform.SetParent(target.transform.parent);
			projectile.transform.localScale = Vector3.one;
			projectile.transform.localPosition = startPos;
			
			if(projectileFader != null)
			{
				has_start_animation = true;
				projectileFader.alpha = 0f;
				Go.addTween(new GoTween(projectileFader, 0.2f, new GoTweenConfig().floatProp("alpha", 1f)));
			}

			if(animator != null && animator.HasState(0, Animator.StringToHash("start")))
			{
				has_start_animation = true;
				StartCoroutine(StartEffectAnimation(animator, "start"));

				float start_anim_duration = CurrentAnimationDuration(animator);

				// The loop clip only plays if the flight lasts longer than the start clip, and it
				// waits for the start clip to finish.
				if(CombatTime(ProjectileTween.totalDuration) > start_anim_duration)
					StartCoroutine(LoopEffectAnimation(animator, "loop", start_anim_duration));
			}

			if(!has_start_animation)
			{
				projectile.transform.localScale = Vector3.one * 0.4f;
				Go.addTween(new GoTween(projectile.transform, projectileDuration/2f, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadIn)));
			}
		});


		// Runs when the flight ends. Particles stop emitting, and the end animation plays if one
		// exists, else a fade; with neither, the projectile is hidden at once. The wrapper is
		// destroyed after 4s so particles already in the air and end animations can finish.
		ProjectileTween.setOnCompleteHandler((a) =>
		{
			bool has_end_animation = false;

			// Play end sound
			if(endSound != null)
				Managers.Audio.PlaySound(endSound);

			var particleSystems = go.transform.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSystems.Length; ++i)
			{
				particleSystems[i].Stop();
			}

			if(animator != null && animator.HasState(0, Animator.StringToHash("end")))
			{
				has_end_animation = true;
				StartCoroutine(EndEffectAnimation(animator, "end"));
			} 

			if(!has_end_animation && projectileFader != null)
			{
				has_end_animation = true;
				Go.addTween(new GoTween(projectileFader, 0.2f, new GoTweenConfig().floatProp("alpha", 0f, false)));
			}

			if(!has_end_animation)
				projectile.gameObject.SetActive(false);

			Destroy(projectile, 4f);
		});

		return CombatAnimator.UpdateTween(ProjectileTween);
	}


	/// <summary>
	/// Does nothing when the prefab is null. It waits for delay, spawns the effect at the card or
	/// centered in ScreenEffectContainer, and with an Animator plays the start clip and then the
	/// loop for the rest of duration. Without an Animator nothing waits between spawn and teardown,
	/// so duration has no effect.
	/// </summary>
	private IEnumerator CardEffect(
		GameObject card, 
		GameObject effectPrefab, 
		float delay, 
		float duration, 
		bool isScreenEffect, 
		string sound,
		string endSound = null)
	{
		if(effectPrefab == null)
			yield break;

		yield return CombatWait(delay);

		GameObject effect = GameObject.Instantiate(effectPrefab) as GameObject;
		ApplySpeed(effect);

		if(isScreenEffect)
		{
			effect.transform.SetParent(ScreenEffectContainer, false);
			effect.transform.localPosition = new Vector3(0f, 0f, CARD_EFFECT_Z);
		}
		else
		{
			effect.transform.SetParent(card.transform.parent, false);
			effect.transform.position = card.transform.position + new Vector3(0f, 0f, CARD_EFFECT_Z);
		}

		bool has_particles = false;
		var particleSystems = effect.transform.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleSystems.Length; ++i)
		{
			var particleSystem = particleSystems[i];
			particleSystem.playbackSpeed = Managers.Player.CombatSpeedSetting;
			has_particles = true;
		}
		if(effect.GetComponent<ParticleSystem>() != null)
		{
			effect.GetComponent<ParticleSystem>().playbackSpeed = Managers.Player.CombatSpeedSetting;
			has_particles = true;
		}

		if(sound != null)
			Managers.Audio.PlaySound(sound);

		effect.SetActive(true);
		Animator animator = effect.transform.GetComponentInChildren<Animator>();
		if(animator != null)
		{
			// Play start animation
			yield return StartCoroutine(StartEffectAnimation(animator, "start"));
			float start_anim_duration = CurrentAnimationDuration(animator);

			// Begin loop animation
			yield return StartCoroutine(LoopEffectAnimation(animator, "loop", 0, duration - start_anim_duration));
		}

		// Destroy delay is the largest that applies: 4s for particles so emitted ones finish, 0.2s
		// for a fade, 4s for an end animation. With none of them it stays 0 and the effect is
		// hidden right away.
		float destroyDelay = has_particles ? 4f : 0f;
		for (int i = 0; i < particleSystems.Length; ++i)
		{
			particleSystems[i].Stop();
		}

		if(effect.GetComponent<ParticleSystem>() != null)
			effect.GetComponent<ParticleSystem>().Stop();

		if(endSound != null)
			Managers.Audio.PlaySound(endSound);

		bool has_end_anim = false;

		// Fade
		if(effect.GetComponent<Fader>() != null)
		{
			has_end_anim = true;
			destroyDelay = Mathf.Max(destroyDelay, 0.2f);
			Go.addTween(
				new GoTween(
					effect.GetComponent<Fader>(), 
					0.2f, 
					new GoTweenConfig().floatProp("alpha", 0f, false)
				)
			);
		}

		// End animation
		if(animator != null && animator.HasState(0, Animator.StringToHash("end")))
		{
			has_end_anim = true;
			destroyDelay = Mathf.Max(destroyDelay, 4f);
			StartCoroutine(EndEffectAnimation(animator, "end"));
		}

		if(!has_end_anim)
			effect.SetActive(false);

		// Cleanup
		Destroy(effect, destroyDelay);

	}

	/// <summary>
	/// Renaming the animator's object records the current phase. LoopEffectAnimation reads the name
	/// and skips its loop once an end phase has started.
	/// </summary>
	private IEnumerator StartEffectAnimation(Animator animator, string startAnimName)
	{
		animator.gameObject.name = "StartEffect";
		AnimationClip[] allClips = animator.runtimeAnimatorController.animationClips;

		if(animator.HasState(0, Animator.StringToHash(startAnimName)))
		{
			animator.Play(startAnimName);
			yield return CombatWait(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
		}
	}

	/// <summary>
	/// Returns without playing when the end phase has already begun during the delay. A duration of
	/// 0 starts the loop and returns at once.
	/// </summary>
	private IEnumerator LoopEffectAnimation(Animator animator, string loopAnimName, float delay = 0, float duration = 0)
	{
		yield return CombatWait(delay);

		if(animator.gameObject.name == "EndEffect")
			yield break;

		animator.gameObject.name = "LoopEffect";
		AnimationClip[] allClips = animator.runtimeAnimatorController.animationClips;
		if(animator.HasState(0, Animator.StringToHash(loopAnimName)))
		{
			animator.Play(loopAnimName);
			if (duration > 0)
				yield return CombatWait(duration);
		}
	}

	/// <summary>
	/// Length of the clip now playing on layer 0, converted to combat seconds.
	/// </summary>
	private float CurrentAnimationDuration(Animator animator)
	{
		return CombatTime(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
	}

	/// <summary>
	/// Marks the end phase first so a pending LoopEffectAnimation will not replace the end clip.
	/// </summary>
	private IEnumerator EndEffectAnimation(Animator animator, string endAnimName)
	{
		animator.gameObject.name = "EndEffect";
		AnimationClip[] allClips = animator.runtimeAnimatorController.animationClips;

		if(animator.HasState(0, Animator.StringToHash(endAnimName)))
		{
			animator.Play(endAnimName);
			yield return CombatWait(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
		}
	}

	/// <summary>
	/// Barrier is checked before bodyguard, so a card with both shows the shield. With neither,
	/// nothing is shown; otherwise the block effect stays for 2 combat seconds.
	/// </summary>
	private IEnumerator CardBlockTween(GameObject card)
	{
		string prefab = null;
		string sound = null;

		if(card.GetComponent<ICombatEntity>().GetCombatStatus("barrier", string.Empty) > 0)
		{
			prefab = "Prefabs/NewBattleFX/Shield_Blocking";
			sound = "Combat/sfx_shield_card_hit";
		}
		else if(card.GetComponent<ICombatEntity>().GetCombatStatus("bodyguard", string.Empty) > 0)
		{
			prefab = "Prefabs/NewBattleFX/Bodyguard_Blocking";
			sound = "Combat/sfx_bodyguard_impact";
		}

		if(prefab == null)
			yield break;
			
		Managers.Audio.PlaySound(sound);

		GameObject block = ResourceCache.Instantiate<GameObject>(prefab);
		block.transform.SetParent(card.transform.parent, true);
		block.transform.position = card.transform.position + new Vector3(0f, 0f, CARD_EFFECT_Z);
		ApplySpeed(block);

		yield return CombatWait(2f);

		Destroy(block);
	}

	/// <summary>
	/// With CardUID 0, handles every card named in action.Status; otherwise only that card. Cards
	/// in excludeUIDs get no floating number. Health and attack changes show a number; other flags
	/// keep value 0 and are only written in the final pass.
	/// </summary>
	public IEnumerator StatusChange(ServiceCombatActionData action, float delay, int CardUID = 0, List<int> excludeUIDs = null)
	{
		yield return CombatWait(delay);

		// Example: statuses for UIDs 5, 5 and 7 give Targets {5, 7}.
		int[] Targets = CardUID == 0 ? (
			from x in action.Status
			group x by x.CardUID into grouped 
			select grouped.Key
		).ToArray() : new int[] {CardUID};

		Dictionary<int, List<GameObject>> gos = new Dictionary<int, List<GameObject>>();

		foreach(ServiceCombatStatusData status in action.Status)
		{
			if(!Targets.Contains(status.CardUID))
				continue;

			if(excludeUIDs != null && excludeUIDs.Contains(status.CardUID))
				continue;

			int TargetUID = status.CardUID;
			GameObject targetGO = Board.GetCardByUID(TargetUID);

			if(targetGO == null)
				continue;

			bool positive = true; 
			int value = 0;
			GameObject statusDisplayPrefab = null;

			switch(status.StatusFlag)
			{
			case "health":
				statusDisplayPrefab = HealthStatusDisplayPrefab;
				// Change is the new value minus the card's current value: new health 3 over
				// current 7 gives -4, shown as "-4".
				value = status.StatusValue - targetGO.GetComponent<ICombatEntity>().GetCombatStatus(status.StatusFlag, string.Empty);

				// For shrapnel, a loss of health also plays the health debuff effect, and the
				// block effect is tried whatever the value.
				if(action.SkillID == "shrapnel")
				{
					if(value < 0)
					{
						yield return new WaitForSeconds(HealthDebuffEffect.Delay);
						StartCoroutine(
							CardEffect(
								targetGO, 
								HealthDebuffEffect.Prefab, 
								HealthDebuffEffect.Delay, 
								HealthDebuffEffect.Duration, 
								false, 
								HealthDebuffEffect.Sound,
								null
							)
						);

					}

					StartCoroutine(
						CardBlockTween(targetGO)
					);
				}

				if(action.SkillID == "leech")
				{
					if(value > 0)
					{
						yield return new WaitForSeconds(HealthBuffEffect.Delay);
						StartCoroutine(
							CardEffect(
								targetGO, 
								HealthBuffEffect.Prefab, 
								HealthBuffEffect.Delay, 
								HealthBuffEffect.Duration, 
								false, 
								HealthBuffEffect.Sound,
								null
							)
						);
					}
				}

				// Cards with a UID of 0 or more whose new health is 0 or less start the death
				// fade.
				if(TargetUID >= 0 && status.StatusValue <= 0)
					StartCoroutine(CardFadeDeath(targetGO));

				break;
			case "attack":
				statusDisplayPrefab = AttackStatusDisplayPrefab;
				value = status.StatusValue - targetGO.GetComponent<ICombatEntity>().GetCombatStatus(status.StatusFlag, string.Empty);
				break;
			}

			// An unchanged value gets no number; the final pass still writes it.
			if(value == 0)
				continue;

			// Set after so that we can know how to react to an effect (cause some go away after)
			targetGO.GetComponent<ICombatEntity>().SetCombatStatus(status.StatusFlag, status.StatusValue, string.Empty);



			// Gains get a "+" and are colored green; losses are colored red.
			string text = (value > 0 ? "+" : string.Empty) + value.ToString();

			if(!gos.ContainsKey(TargetUID))
				gos[TargetUID] = new List<GameObject>();

			GameObject go = GameObject.Instantiate(statusDisplayPrefab) as GameObject;             
			go.name = "StatusDisplay (" + targetGO.name + ") " + status.StatusFlag + " " + text;
			go.transform.FindChild("Text").GetComponent<TextMeshPro>().text = text;
			go.transform.FindChild("Text").GetComponent<TextMeshPro>().color = (positive && value > 0) ? Color.green : Color.red;
			go.transform.SetParent(targetGO.transform.parent, false);
			go.transform.localScale = Vector3.one * 0.5f;

			gos[TargetUID].Add(go);
		}

		foreach(int TargetUID in gos.Keys)
		{
			for(int i = 0; i < gos[TargetUID].Count; i++)
			{
				GameObject go = gos[TargetUID][i];
				GameObject target = Board.GetCardByUID(TargetUID);

				if(target == null)
					continue;

				// Numbers on one card fan out 0.8 apart around its center: three numbers sit at
				// -0.8, 0 and 0.8, two at -0.4 and 0.4.
				float xOffset = 0.8f * (i - (gos[TargetUID].Count-1)/2f);
				bool isOpponent = Board.IsOpponent(target);
				// Numbers drift 0.8 up on opponent cards and 0.8 down on the player's cards.
				Vector3 positionDelta = new Vector3(0f, isOpponent ? 0.8f : -0.8f, 0f);

				go.transform.position = target.transform.position + new Vector3(xOffset, 0f, CARD_EFFECT_STATUS_Z);

				// Move 0.4s, hold 0.6s, fade 0.4s: 1.4 combat seconds in all, matching the wait
				// before the displays are destroyed.
				GoTweenChain chain = new GoTweenChain();
				chain.append(new GoTween(go.transform, 0.4f, new GoTweenConfig().localPosition(positionDelta, true).setEaseType(GoEaseType.QuadInOut)));
				chain.appendDelay(0.6f);
				chain.append(new GoTween(go.GetComponent<Fader>(), 0.4f, new GoTweenConfig().floatProp("alpha", 0f)));
				UpdateTween(chain).play();
			}
		}

		// Writes every status of the handled cards again, now with StatusString. This pass checks
		// Targets but not excludeUIDs, so excluded cards also get their final values here.
		foreach(ServiceCombatStatusData status in action.Status)
		{
			if(Targets.Contains(status.CardUID))
			{
				int TargetUID = status.CardUID;
				GameObject targetGO = Board.GetCardByUID(TargetUID);

				if(targetGO == null)
					continue;

				targetGO.GetComponent<ICombatEntity>().SetCombatStatus(status.StatusFlag, status.StatusValue, status.StatusString);
			}
		}

		yield return CombatWait(1.4f);

		foreach(int TargetUID in gos.Keys)
		{
			foreach(GameObject go in gos[TargetUID])
				Destroy(go);
		}
	}

	/// <summary>
	/// Fades the card's Fader alpha and its CardView color to clear together over 0.5s. When the
	/// fade begins it plays the destroy sound, spawns the death effect 0.1 in front of the card for
	/// 4s, and marks the CardView dead.
	/// </summary>
	private IEnumerator CardFadeDeath(GameObject card)
	{
		if(card == null)
			yield break;
		
		GoTweenFlow cardFadeOut = new GoTweenFlow();
		cardFadeOut.autoRemoveOnComplete = true;
		cardFadeOut.insert(0f, new GoTween(card.GetComponent<Fader>(), 0.5f, new GoTweenConfig().floatProp("alpha", 0f)));
		cardFadeOut.insert(0f, new GoTween(card.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear)));

		cardFadeOut.setOnBeginHandler((x) =>
		{
			if(card != null)
			{
				Managers.Audio.PlaySound("Combat/sfx_throwdown_destroy-card");

				GameObject cardDeathEffect = GameObject.Instantiate(CardDeathPrefab) as GameObject;
				cardDeathEffect.transform.SetParent(card.transform.parent, false);
				cardDeathEffect.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z - 0.1f);
				Destroy(cardDeathEffect, 4f);
	
				card.GetComponent<CardView>().status = CardView.CardStatus.dead;
			}
		});

		UpdateTween(cardFadeOut).play();
		yield return CombatWait(0.5f);
	}
	#endregion

	#endregion
}
