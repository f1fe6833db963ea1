/*
 * Drives an anomaly NPC through three swappable behaviours: chasing a hero, pursuing a task
 * holder, and fleeing light or temperature. Each UpdateTime call first searches the configured
 * tasks in priority order for a reachable, safe, free holder, storing it in availableTarget, and
 * then advances the current behaviour. Behaviours switch only through the CurrentBehaviour setter,
 * which runs OnExit on the old one and OnEnter on the new one, and they share the NPC's fields
 * such as holderInteraction, heroLeaveFrom and HeroToPursuit. OnUpdate handles per-frame agent
 * tuning, hover time scaling and lifetime display, while coroutines cover appearance and
 * disappearance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using HighlightingSystem;
using UnityEngine;
using UniLinq;
using Balance;

public class NPC : Character
{
	/// <summary>
	/// Pairs the holders found for one task with that task's config entry; Task wraps the single
	/// task in a one-element sequence so it can be passed straight to the holder search methods.
	/// </summary>
	private class NPCTarget
	{
		private KeyValuePair<IEnumerable<ITaskHolder>, Balance.NPCBehaviour.TaskDesc> target;
		public bool Pursuit { get { return target.Value.Pursuit; } }
		public float PursuitTime { get { return target.Value.PursuitTime; } }
		public IEnumerable<ITaskHolder> Holders { get { return target.Key; } }
		public IEnumerable<Balance.Task> Task { get { return Enumerable.Repeat(target.Value.Task, 1); } }

		public NPCTarget(IEnumerable<ITaskHolder> holders, Balance.NPCBehaviour.TaskDesc task)
		{
			target = new KeyValuePair<IEnumerable<ITaskHolder>, Balance.NPCBehaviour.TaskDesc>(holders, task);
		}
	}
	/// <summary>
	/// Base of the state pattern: Update runs once per UpdateTime tick, and OnEnter and OnExit run
	/// only from the NPC's CurrentBehaviour setter.
	/// </summary>
	private abstract class IBehaviour
	{
		protected readonly NPC npc;

		public abstract void Update(float time);

		public IBehaviour(NPC npc)
		{
			this.npc = npc;
		}

		public virtual void OnExit() { }
		public virtual void OnEnter() { }
	}
	/// <summary>
	/// Moves the NPC to random points around the chosen hero and hands over to PursuitTask once a
	/// task becomes available.
	/// </summary>
	private class PursuitHero : IBehaviour
	{
		/// <summary>
		/// Set at the end of each repath when the NPC stands within PursuitHeroDistance of the
		/// hero; this allows switching to a found task.
		/// </summary>
		private bool isHeroNear = false;

		public PursuitHero(NPC npc) : base(npc)
		{
		}

		public override void OnEnter()
		{
			npc.ChooseHeroToPursuit();

			npc.Agent.ResetPath();

			isHeroNear = false;

			LogModule<LogModuleConfigs.Global>.i("Anomaly {0} persecutes {1}.", npc.Entity.Description.name, npc.HeroToPursuit != null ? npc.HeroToPursuit.Description.name : "Nobody");
		}

		public override void Update(float time)
		{
			// Suffer may switch to LeaveSuffering, so the rest of this method must not run
			// afterwards.
			if (npc.Suffer()) return;

			if (isHeroNear || npc.NpcBehaviour.AlwaysPursuitTask)
			{
				if (npc.availableTarget != null)
				{
					npc.CurrentBehaviour = npc.pursuitTask;
					return;
				}
			}

			if (npc.HeroToPursuit == null) return;

			// Assigning the same behaviour again runs OnExit and OnEnter, so ChooseHeroToPursuit
			// picks a living hero.
			if (npc.HeroToPursuit.Instance.IsFallen)
			{
				npc.CurrentBehaviour = npc.pursuitHero;
				return;
			}

			// Squared lengths are compared to avoid a square root; it checks whether the current
			// destination is already near the hero.
			bool isNear = (npc.Destination - npc.HeroToPursuit.InstancePos).sqrMagnitude <
				npc.NpcBehaviour.PursuitHeroDistance * npc.NpcBehaviour.PursuitHeroDistance;

			bool isSafe = npc.IsSafeTarget(npc.HeroToPursuit.CurrentRoom);

			// While the current point is still near a safe hero, the NPC keeps walking until it
			// arrives instead of repathing every tick.
			if (isNear && isSafe)
			{
				if (!npc.IsTargetReached(true)) return;
			}

			// A hero inside an unsafe room cannot be followed in, so the NPC circles the outer
			// border of that building.
			if (!isSafe)
			{
				npc.PursuitBuilding(npc.HeroToPursuit.CurrentRoom.Building.Shape);
				return;
			}

			Vector3 pursuitPoint = Vector3.zero;

			var attempt = 0;

			do
			{
				float angle = 2.0f * Mathf.PI * R.game.random.NextFloat();
				Vector3 direction = new Vector3(Mathf.Cos(angle), 0.0f, Mathf.Sin(angle));

				// Distance from the hero ranges from two agent radii up to that plus
				// PursuitHeroDistance; with radius 0.5 and distance 5 the point lands 1 to 6 units
				// away.
				float distance = npc.HeroToPursuit.Instance.Agent.radius * 2.0f +
					R.game.world.Random.NextFloat() * npc.NpcBehaviour.PursuitHeroDistance;

				pursuitPoint = npc.HeroToPursuit.InstancePos + direction * distance;

				// Up to maxAttemptsCount + 1 random points are tried before this tick gives up and
				// the NPC keeps its previous path.
				if (attempt > npc.maxAttemptsCount)
				{
					LogModule<LogModuleConfigs.Global>.e("LeaveSuffering in update max attempts count reached.");

					return;
				}

				attempt++;
			}
			while (!npc.IsSafeTarget(pursuitPoint) || !npc.PreparePaths(pursuitPoint, false));

			npc.SetAgentNextPath();

			isHeroNear = (npc.transform.position - npc.HeroToPursuit.InstancePos).
				sqrMagnitude <= npc.NpcBehaviour.PursuitHeroDistance * npc.NpcBehaviour.PursuitHeroDistance;
		}
	}
	/// <summary>
	/// Active while the NPC suffers from light or temperature; it sets Fear on entry and clears it
	/// on exit, and it returns to hero pursuit once the cause is gone.
	/// </summary>
	private class LeaveSuffering : IBehaviour
	{
		public LeaveSuffering(NPC npc) : base(npc)
		{
		}

		public override void OnEnter()
		{
			npc.Fear = true;
			npc.AttackSound = false;

			npc.Agent.ResetPath();

			npc.Entity.HandleAction(npc.NpcBehaviour.OnEnterFear);

			LogModule<LogModuleConfigs.Global>.i("Anomaly {0} suffers!", npc.Entity.Description.name);
		}

		public override void OnExit()
		{
			npc.Fear = false;

			npc.Entity.HandleAction(npc.NpcBehaviour.OnExitFear);
		}

		public override void Update(float time)
		{
			// Each new escape point is chosen only after the previous one is reached.
			if (!npc.IsTargetReached(true)) return;

			if (npc.SuffersTemperature() && npc.Entity.CurrentRoom != null)
			{
				npc.PursuitBuilding(npc.Entity.CurrentRoom.Building.Shape);
			}
			else if (npc.SuffersUnderLight())
			{
				// Null here means the light comes from the room itself, not from a flashlight, so
				// the building border is used as the escape.
				if (npc.heroLeaveFrom == null)
				{
					npc.PursuitBuilding(npc.Entity.CurrentRoom.Building.Shape);
				}
				else
				{
					// Retreat from flashlight
					Vector3 from = npc.heroLeaveFrom.transform.position - npc.transform.position;
					from.y = 0.0f;

					from.Normalize();

					Vector3 retreatPoint = Vector3.zero;

					float angle = 0.0f;

					var angleAttempt = 0;

					var attempt = 0;

					do
					{
						// The first RetreatAngleAttempts + 1 tries keep angle 0, which means
						// straight away from the hero; after that the spread widens by
						// RetreatAngleStep each try, up to 180 degrees. With 3 attempts and step
						// 30, tries 1 to 4 go straight back and try 10 reaches 180.
						if (angleAttempt++ > npc.NpcBehaviour.RetreatAngleAttempts)
						{
							angle = Mathf.Clamp(angle + npc.NpcBehaviour.RetreatAngleStep, 0.0f, 180.0f);
						}

						float alpha = R.game.world.Random.NextFloat() * angle * Mathf.Deg2Rad;
						int rnd = (R.game.world.Random.Next() % 2) != 0 ? -1 : 1;

						// Rotates the direction in the XZ plane by alpha, clockwise or
						// counter-clockwise depending on rnd; from is overwritten, so rotations
						// accumulate across tries.
						float x = from.x * Mathf.Cos(alpha) + from.z * rnd * Mathf.Sin(alpha);
						float z = from.x * -rnd * Mathf.Sin(alpha) + from.z * Mathf.Cos(alpha);

						from = new Vector3(x, 0.0f, z);

						float dist = npc.NpcBehaviour.RetreatDistance.min + (npc.NpcBehaviour.RetreatDistance.max - npc.NpcBehaviour.RetreatDistance.min) *
							R.game.world.Random.NextFloat();

						// from points toward the hero, so subtracting it moves the retreat point
						// away from the light.
						retreatPoint = npc.transform.position - from * dist;

						// The give-up counter starts only once the full 180-degree spread is in
						// use.
						if (angle >= 180.0f)
						{
							if (attempt++ > npc.maxAttemptsCount)
							{
								LogModule<LogModuleConfigs.Global>.e("NPC pursuit building failed. Attempts count reached.");

								return;
							}
						}
					}
					while (!npc.IsSafeTarget(retreatPoint) || !npc.PreparePaths(retreatPoint, false));

					npc.SetAgentNextPath();
				}
			}
			else npc.CurrentBehaviour = npc.pursuitHero;
			}
		}
	/// <summary>
	/// Walks to the nearest holder of the chosen task, starts the task there, optionally with a
	/// holder interaction, and returns to hero pursuit when the task completes or the path fails.
	/// </summary>
	private class PursuitTask : IBehaviour
	{
		/// <summary>
		/// Remaining seconds for which a pursuit-type task is followed after it drops out of the
		/// normal search.
		/// </summary>
		private float pursuitTime;
		private ITaskHolder target;
		private NPCTarget pursuitTask;
		private TaskInstance currentTask;
		/// <summary>
		/// Holder position at the time the last path was set; a change triggers a repath in
		/// RebuildPathIfNeeded.
		/// </summary>
		private Vector3 previousTarget;

		public PursuitTask(NPC npc) : base(npc)
		{
		}

		/// <summary>
		/// Leaving cancels any running task and interaction and clears the NPC's target point and
		/// potential task.
		/// </summary>
		public override void OnExit()
		{
			pursuitTask = null;

			if (currentTask != null) StopTask();

			ResetTarget();
		}

		public override void OnEnter()
		{
			LogModule<LogModuleConfigs.Global>.i("Anomaly {0} found some task.", npc.Entity.Description.name);
		}

		public override void Update(float time)
		{
			if (npc.Suffer()) return;

			// While a task runs, only completion is checked; a new target is looked for only when
			// no path calculation is pending.
			if (currentTask != null) CompleteTask();
			else if (!npc.Agent.pathPending) StartTaskOrSetTarget(time);

			RebuildPathIfNeeded();
		}

		private void SetTarget(float time)
		{
			var npcTask = npc.availableTarget;

			// No task qualifies this tick, but a pursuit task is active, so the same holder is
			// searched again without distance limits and the timer is counted down.
			if (npcTask == null && pursuitTask != null)
			{
				// The radius is the square root of float.MaxValue, so its square stays finite
				// while any distance passes.
				var holders = npc.SearchForSafeTargetAndCloserHolder(pursuitTask.Task, Mathf.Sqrt(float.MaxValue));
				holders = holders.Where(holder => holder == target);

				if ((pursuitTime -= time) <= 0.0f || !holders.Any())
				{
					LogModule<LogModuleConfigs.Global>.e("Anomaly {0} stops pursuit of task {1}.", npc.Entity.Description.name, pursuitTask.Task.Single().name);

					pursuitTask = null;
				}

				npcTask = pursuitTask;
			}

			if (npcTask == null) npc.CurrentBehaviour = npc.pursuitHero;
			else
			{
				SetTarget(npcTask.Holders, npcTask.Task);

				// A newly found target restarts the pursuit time; the pursued one counts it down.
				if (npcTask.Pursuit && npcTask != pursuitTask) pursuitTime = npcTask.PursuitTime;
				// Only pursuit-type tasks are remembered, so a non-pursuit task is dropped as soon
				// as the search stops finding it.
				if (npcTask.Pursuit) pursuitTask = npcTask;
				else pursuitTask = null;
			}
		}

		private void RebuildPathIfNeeded()
		{
			// Holders such as heroes can move; the path is rebuilt only when the holder moved and
			// the task cannot be done from the current spot.
			if (target != null && target.InstancePos != previousTarget && !npc.CanPerformTaskAtDistance())
			{
				if (npc.Entity.ActiveTask != null) StopTask();

				// previousTarget is updated only on success; a failed destination sends the NPC
				// back to hero pursuit.
				if (npc.Agent.SetDestination(target.InstancePos)) previousTarget = target.InstancePos;
				else npc.CurrentBehaviour = npc.pursuitHero;
			}
		}

		private void CompleteTask()
		{
			// Waits until the running task reports completion.
			if (!currentTask.IsCompleted) return;

			LogModule<LogModuleConfigs.Global>.i("Anomaly {0} complete task {1}.", npc.Entity.Description.name, currentTask.task.name);

			if (npc.holderInteraction != null)
			{
				npc.holderInteraction.Complete();

				LogModule<LogModuleConfigs.Global>.i("Anomaly {0} complete interaction.", npc.Entity.Description.name);

				npc.holderInteraction = null;
			}

			// Completing one of the disappearance tasks kills the anomaly.
			if (npc.NpcBehaviour.DisappearanceTasks != null && npc.NpcBehaviour.DisappearanceTasks.Contains(currentTask.task)) npc.Kill();

			// Switching away runs OnExit, which releases the task and clears the target.
			npc.CurrentBehaviour = npc.pursuitHero;
		}
		private void StartTaskOrSetTarget(float time)
		{
			// A task can start only with a target, no active task, a potential task, and its
			// holder visible to the locator.
			if (target != null && npc.Entity.ActiveTask == null && npc.Entity.PotentialTask != null && npc.Locator.IsVisible(npc.Entity.PotentialTask.TaskHolder))
			{
				// Tasks that can be done from a distance start at once and stop the agent where it
				// stands.
				if (npc.CanPerformTaskAtDistance())
				{
					// We reached target
					npc.Agent.ResetPath();

					OnReachedInteractionPoint();

					return;
				}

				if (npc.IsTargetReached(true))
				{
					OnReachedInteractionPoint();

					return;
				}
			}

			SetTarget(time);
		}

		private void OnReachedInteractionPoint()
		{
			// The potential task chosen in SetTarget becomes the running task.
			currentTask = npc.Entity.PotentialTask;
			StartTask();

			npc.PrepareTaskAnimations();
			}
		private void StartTask()
		{
			LogModule<LogModuleConfigs.Global>.i("Anomaly {0} starts task {1}.", npc.Entity.Description.name, currentTask.task.name);

			npc.Entity.HandleAction(new StartTaskAction(currentTask));

			// Without configured interactions, the task runs alone.
			if (npc.NpcBehaviour.Interactions == null || npc.NpcBehaviour.Interactions.Length == 0) return;

			var holder = npc.Entity.ActiveTask.TaskHolder;

			// Tries each interaction config in order; the first one that creates an instance for
			// this holder is used.
			for (var i = 0; npc.holderInteraction == null && i < npc.NpcBehaviour.Interactions.Length; i++)
			{
				npc.holderInteraction = npc.NpcBehaviour.Interactions[i].CreateInstance(holder, npc);
			}

			if (npc.holderInteraction != null)
			{
				npc.holderInteraction.Start();

				LogModule<LogModuleConfigs.Global>.i("Anomaly {0} interacts with {1}.", npc.Entity.Description.name, holder.name);
			}
		}

		private void StopTask()
		{
			// A task stopped early cancels its interaction instead of completing it.
			if (npc.holderInteraction != null)
			{
				npc.holderInteraction.Cancel();

				LogModule<LogModuleConfigs.Global>.i("Anomaly {0} stops interact.", npc.Entity.Description.name);

				npc.holderInteraction = null;
			}

			npc.Entity.HandleAction(new StopTaskAction());

			LogModule<LogModuleConfigs.Global>.i("Anomaly {0} stops task {1}.", npc.Entity.Description.name, currentTask.task.name);

			currentTask = null;
		}

		private void ResetTarget()
		{
			currentTask = null;
			target = null;
			npc.TargetPoint = null;
			npc.Entity.PotentialTask = null;
		}
		private void SetTarget(IEnumerable<ITaskHolder> holders, IEnumerable<Balance.Task> tasks)
		{
			// An empty holder set leaves the current target unchanged.
			if (holders == null || !holders.Any()) return;

			// Picks the holder nearest to the NPC by squared distance.
			var holder = holders.FindMin(t => (npc.transform.position - t.InstancePos).sqrMagnitude);

			// A new holder gets a fresh interaction point, path and potential task; the same
			// holder only has its potential task found again if it was cleared.
			if (target != holder)
			{
				target = holder;
				previousTarget = target.InstancePos;
				npc.TargetPoint = GetTargetPoint(target.points);
				npc.Entity.PotentialTask = target.Tasks.Find(task => tasks.Contains(task.task));

				LogModule<LogModuleConfigs.Global>.i("Anomaly {0} sets target {1} with task {2}.", npc.Entity.Description.name,
					target.name, npc.Entity.PotentialTask.task.name);
			}
			else if (npc.Entity.PotentialTask == null && target != null)
			{
				npc.Entity.PotentialTask = target.Tasks.Find(task => tasks.Contains(task.task));

				LogModule<LogModuleConfigs.Global>.i("Anomaly {0} sets target {1} with task {2}.", npc.Entity.Description.name,
					target.name, npc.Entity.PotentialTask.task.name);
			}
		}
		/// <summary>
		/// Tries the holder's interaction points from nearest to farthest and takes the first one a
		/// path can be prepared to, setting that path on the agent; it returns null if none is
		/// reachable.
		/// </summary>
		private InteractionPoint GetTargetPoint(IEnumerable<InteractionPoint> points)
		{
			var sortedPoints = points.OrderBy(point => (point.transform.position - npc.transform.position).sqrMagnitude).ToList();

			for (var i = 0; i < sortedPoints.Count; i++)
			{
				if (npc.PreparePaths(sortedPoints[i].transform.position, false))
				{
					npc.SetAgentNextPath();
					return sortedPoints[i];
				}
			}

			return null;
		}
	}
	[SerializeField]
	private float disappearanceFadeTime;
	/// <summary>
	/// True while hovering this NPC has slowed game time; it guards FreezeTime and RestoreTime.
	/// </summary>
	private bool isTimeFreezed;
	private bool fakeFear;
	private float timeUnderLight;
	private float timeTemperature;
	private AnomalyLifetimeVisualizer visualizer;
	/// <summary>
	/// Shared with PursuitTask: it is created in StartTask and finished in CompleteTask or
	/// cancelled in StopTask.
	/// </summary>
	private Balance.IHolderInteractionInstance holderInteraction;
	/// <summary>
	/// A per-NPC copy of the configured task list, kept in priority order.
	/// </summary>
	private List<Balance.NPCBehaviour.TaskDesc> tasks;
	/// <summary>
	/// The hero whose flashlight the NPC is fleeing; it is set and cleared by SuffersUnderLight.
	/// </summary>
	private Hero heroLeaveFrom;
	/// <summary>
	/// Result of the priority search in the latest UpdateTime tick; it may be null.
	/// </summary>
	private NPCTarget availableTarget;
	private AudioSource attackSource;

	private IBehaviour pursuitHero;
	private IBehaviour pursuitTask;
	private IBehaviour leaveSuffering;
	private IBehaviour currentBehaviour;

	/// <summary>
	/// The only place behaviours switch: the old one's OnExit runs before the new one's OnEnter,
	/// and null is allowed to stop all behaviour.
	/// </summary>
	private IBehaviour CurrentBehaviour
	{
		get { return currentBehaviour; }
		set
		{
			if (currentBehaviour != null)
			{
				currentBehaviour.OnExit();
			}

			currentBehaviour = value;

			if (currentBehaviour != null)
			{
				currentBehaviour.OnEnter();
			}
		}
	}

	private Balance.NPCBehaviour NpcBehaviour { get { return Entity.Description.Behaviour; } }
	private CharacterEntity HeroToPursuit { get { return Entity.HeroToPursuit; } set { Entity.HeroToPursuit = value; } }

	/// <summary>
	/// Shows fear effects for fearless NPCs without changing behaviour; actions fire only when the
	/// value changes.
	/// </summary>
	private bool FakeFear
	{
		get { return fakeFear; }
		set
		{
			if (!fakeFear && value)
			{
				Entity.HandleAction(NpcBehaviour.OnEnterFear);

				Fear = true;
			}
			else if (fakeFear && !value)
			{
				Entity.HandleAction(NpcBehaviour.OnExitFear);

				Fear = false;
			}

			fakeFear = value;
		}
	}

	/// <summary>
	/// The base fear flag, unmasked by FearLess.
	/// </summary>
	public bool IsRealFear
	{
		get { return base.Fear; }
	}
	
	public override bool Fear
	{
		get { return !NpcBehaviour.FearLess && base.Fear; }
	}

	public override bool IsSuffering
	{
		get { return CurrentBehaviour is LeaveSuffering; }
	}

	public override bool IsRunning
	{
		get
		{
			// Indoor speed-up counts as not running.
			return base.IsRunning && !ShouldSpeedUpIndoor();
		}
	}

	public SoundConfig CurrentWalk
	{
		get { return (CurrentBehaviour is LeaveSuffering || FakeFear) ? NpcBehaviour.FearSound : NpcBehaviour.WalkSound; }
	}

	public AudioSource WalkSource { get; set; }

	/// <summary>
	/// Creates a looping 3D attack sound on the first true and destroys it on false, so repeated
	/// true values do not stack sources.
	/// </summary>
	public bool AttackSound
	{
		set {
			if (NpcBehaviour.AttackSound == null) return;

			if (value && attackSource == null)
			{
				attackSource = AudioSourceCreator.Create3DAudioSource(gameObject);

				SoundManager.Instance.PlaySound(attackSource, NpcBehaviour.AttackSound, true);
			}
			else if (!value && attackSource != null)
			{
				Destroy(attackSource.gameObject);

				attackSource = null;
			}
		}
	}

	/// <summary>
	/// Fear and the attack sound are toggled together, and only when the requested state differs.
	/// </summary>
	public void Attack(bool attack)
	{
		if (Fear && !attack)
		{
			Fear = false;
			AttackSound = false;
		}
		else if (!Fear)
		{
			if (attack)
			{
				Fear = true;
				AttackSound = true;
			}
		}
	}
	/// <summary>
	/// The task list is copied before anything else. With appearance, base initialisation waits for
	/// the appearance animation to end.
	/// </summary>
	public override void Init(CharacterEntity entity, bool appearance = false)
	{
		tasks = new List<Balance.NPCBehaviour.TaskDesc>(entity.Description.Behaviour.Tasks);

		SetModel(entity);

		if (appearance) StartCoroutine(WaitForAppearance(entity, entity.Description.Behaviour));
		else base.Init(entity);
	}

	private IEnumerator WaitForAppearance(CharacterEntity entity, Balance.NPCBehaviour behaviour)
	{
		// Captured before waiting so a zone change during the animation can be detected.
		var zone = R.game.world.CurrentZone;
		var animator = Model.GetComponentInChildren<Animator>();

		// Added to the squad at once, then removed again if the zone changed or is final.
		R.game.world.squad.AddCharacter(entity);

		entity.Appearing = true;

		if (animator.runtimeAnimatorController != null)
		{
			var light = Model.GetComponentInChildren<Light>();
			var savedIntensity = light.intensity;

			light.intensity = 0.0f;

			// The light fades in over the length of the current animation clip.
			light.DOIntensity(savedIntensity, animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

			if (behaviour.AppearanceSound != null)
			{
				AudioSourceCreator.PlaySound(SoundManager.Instance, gameObject, behaviour.AppearanceSound, false);
			}

			// Waits until the appearance clip has played through once.
			yield return new WaitWhile(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
		}

		if (zone != R.game.world.CurrentZone || SingletonComponent<GameSessionControllersAggregator>.Instance.IsFinalZone)
		{
			Destroy(gameObject);
			R.game.world.squad.RemoveCharacter(entity);
		}
		else base.Init(entity);
	}

	private void SetModel(CharacterEntity entity)
	{
		transform.localPosition = entity.Transform.GetPosition();
		transform.localRotation = entity.Transform.GetRotation();

		Model = Instantiate(entity.Description.model.asset);

		Model.SetParent(modelHolder);

		Model.transform.localPosition = Vector3.zero;
		Model.transform.localEulerAngles = Vector3.zero;
	}

	protected override void OnInitialize(bool appearance)
	{
		// Time-limited anomalies schedule their own Kill after LifeTime seconds.
		if (NpcBehaviour.Disappearance == NPCBehaviour.DisappearanceType.Time) Invoke("Kill", NpcBehaviour.LifeTime);

		CreateEffectsApplier(gameObject, NpcBehaviour.CreateConfig(this));

		// A mouse click restores normal time if hovering had slowed it.
		InputController.OnMouseClicked += RestoreTime;

		visualizer = Model.GetComponent<AnomalyLifetimeVisualizer>();

		pursuitHero = new PursuitHero(this);
		pursuitTask = new PursuitTask(this);
		leaveSuffering = new LeaveSuffering(this);

		// Turning the agent off and on restarts it at the position set by SetModel.
		Agent.enabled = false;
		Agent.enabled = true;

		// Assigning the first behaviour runs PursuitHero.OnEnter, which picks a hero.
		CurrentBehaviour = pursuitHero;
	}

	private void ChooseHeroToPursuit()
	{
		// если цель уже есть и она жива, то не надо выбирать новую цель
		if (HeroToPursuit != null && !HeroToPursuit.Instance.IsFallen) return;

		// Falls back to all squad heroes when there is no selector or it matches nobody.
		IEnumerable<CharacterEntity> characters = R.game.world.squad.Heroes;

		if (NpcBehaviour.HeroToPursuit == null)
		{
			LogModule<LogModuleConfigs.Global>.e("Random hero will be persecuted by an anomaly {0}, because selector is null!", Entity.Description.name);
		}
		else
		{
			IEnumerable<CharacterEntity> targetHeroes = NpcBehaviour.HeroToPursuit.GetCharacters(R.game.world.squad.Heroes);

			if (targetHeroes.Any())
			{
				characters = targetHeroes;
			}
			else
			{
				LogModule<LogModuleConfigs.Global>.e("No suitable heroes found for anomaly {0} with selector {1}, random hero will be persecuted!", Entity.Description.name, NpcBehaviour.HeroToPursuit);
			}
		}

		HeroToPursuit = (characters.Where(hero => !hero.Instance.IsFallen)).RandomChoice();
			}
	/// <summary>
	/// Only for AlwaysPursuitTask: it switches pursuit to the nearest hero who qualifies as a
	/// holder of this task within PursuitHeroDistance.
	/// </summary>
	private void SearchForOtherHeroes(IEnumerable<Balance.Task> task)
	{
		if (!NpcBehaviour.AlwaysPursuitTask) return;

		var heroes = R.game.world.squad.Heroes.Where(h => IsTargetSafeAndCloserHolder(h, task, NpcBehaviour.PursuitHeroDistance));

		if (heroes.Any())
		{
			var hero = heroes.FindMin(h => (h.Instance.transform.position - transform.position).sqrMagnitude);

			// The nearest hero is already pursued; ChooseHeroToPursuit keeps it if alive.
			if (hero == HeroToPursuit)
			{
				ChooseHeroToPursuit();
			}
			else
			{
				LogModule<LogModuleConfigs.Global>.i("Anomaly {0} persecutes {1} instead of {2}, because he is too close.",
					Entity.name, hero != null ? hero.Description.name : "Nobody", HeroToPursuit != null ? HeroToPursuit.Description.name : "Nobody");

				HeroToPursuit = hero;
			}
			}
		else ChooseHeroToPursuit();
	}
	/// <summary>
	/// Tasks are checked in list order, and the first with any qualifying holder wins. The pursued
	/// hero is preferred as holder when it qualifies.
	/// </summary>
	private NPCTarget SearchTasksByPriority()
	{
		for (var i = 0; i < tasks.Count; i++)
		{
			var task = Enumerable.Repeat(tasks[i].Task, 1);

			SearchForOtherHeroes(task);

			var hero = HeroToPursuit != null && IsTargetSafeAndCloserHolder(HeroToPursuit, task, tasks[i].Distance);

			IEnumerable<ITaskHolder> holders = hero ? Enumerable.Repeat<ITaskHolder>(HeroToPursuit, 1) : SearchForSafeTargetAndCloserHolder(task, tasks[i].Distance);

			if (holders.Any()) return new NPCTarget(holders, tasks[i]);
		}

		return null;
	}

	private bool IsTargetSafeAndCloserHolder(ITaskHolder holder, IEnumerable<Balance.Task> task, float distance)
		{
		return IsTargetAndCloserHolder(holder, task, distance) && IsSafeTarget(holder.room) && IsHolderFree(holder);
	}
	private IEnumerable<ITaskHolder> SearchForSafeTargetAndCloserHolder(IEnumerable<Balance.Task> target, float distance)
	{
		return SearchForTargetAndCloserHolder(target, distance).Where(holder => IsSafeTarget(holder.room)).Where(IsHolderFree);
	}
	/// <summary>
	/// The first task with a potential claim in progress decides: the holder is free only if that
	/// claimed task is this NPC's own potential task.
	/// </summary>
	private bool IsHolderFree(ITaskHolder holder)
	{
		foreach (var task in holder.Tasks)
		{
			if (task.PotenialInProgress) return Entity.PotentialTask == task;
		}

		return true;
	}
	/// <summary>
	/// Outdoors, street rooms and fearless NPCs are always safe; otherwise lit rooms are unsafe for
	/// light-sensitive NPCs, and rooms meeting the temperature condition are unsafe for
	/// temperature-sensitive ones.
	/// </summary>
	private bool IsSafeTarget(RoomEntity room)
	{
		if (room != null && room.Building.StreetRoom != room && !NpcBehaviour.FearLess)
		{
			// Если аномалмия светобоязнь
			if (NpcBehaviour.LightSensitive && room.IsLightOn) return false;
			// аномалия тепловая
			if (NpcBehaviour.TemperatureSensitive && NpcBehaviour.Temperature.IsMet(room.Temperature)) return false;
		}

		return true;
	}

	private bool IsSafeTarget(Vector3 target)
	{
		var room = R.game.world.GetRoomByPoint(target, false);

		return IsSafeTarget(room);
	}
	private bool IsMouseOver()
	{
		return InputController.ObjectsUnderMouse.Contains(gameObject);
	}

	public override void UpdateTime(double time)
	{
		// Nothing updates during a zone transition.
		if (IsFallen || SceneObj<GamePanel>.SceneInstance.NextZoneTransition) return;

		// Ищем задание если можем двигаться
		if (Agent.isActiveAndEnabled) availableTarget = SearchTasksByPriority();

		// Game-time tick, separate from the per-frame OnUpdate below.
		CurrentBehaviour.Update((float)time);
		}
	protected override void OnUpdate()
	{
		if (IsFallen || Entity == null) return;

		UpdateAcceleration();

		AgentControl();

		UpdateTimeScale();

		VisualizeLifetime();

		if (Agent.enabled && !Agent.pathPending) UpdatePaths();

		// The walk sound source is dropped when the state is anything but Idle or Busy.
		if (CurrentState != CharacterState.StateType.Idle && CurrentState != CharacterState.StateType.Busy && WalkSource != null)
		{
			Destroy(WalkSource.gameObject);

			WalkSource = null;
		}
	}

	private void VisualizeLifetime()
	{
		if (visualizer == null) return;

		var health = Entity.stats[StatType.Health];

		// Health ratio in 0..1, for example 30 of 120 gives 0.25.
		visualizer.Visualize((float)(health.value / health.maxValue));
	}

	private void UpdateAcceleration()
	{
		bool indoor = ShouldSpeedUpIndoor();

		// Fleeing a flashlight overrides the indoor and outdoor acceleration.
		if (heroLeaveFrom == null) Agent.acceleration = indoor ? NpcBehaviour.IndoorAcceleration : NpcBehaviour.OutdoorAcceleration;
		else Agent.acceleration = NpcBehaviour.FlashlightAcceleration;

		if (indoor)
		{
			// Indoors the agent turns fast and stops exactly on its point.
			Agent.angularSpeed = 360.0f;
			Agent.stoppingDistance = 0.0f;
		}
		else
		{
			Agent.angularSpeed = NpcBehaviour.AngularSpeed;
			Agent.stoppingDistance = NpcBehaviour.StoppingDistance;
		}
	}

	/// <summary>
	/// True inside a room, or when enabled, when the destination lies in a building and the NPC is
	/// within SpeedUpNearDoorDistance of any of its outside doors.
	/// </summary>
	private bool ShouldSpeedUpIndoor()
	{
		if (Entity.CurrentRoom != null) return true;
		if (!NpcBehaviour.SpeedUpNearDoor) return false;

		RoomEntity room = R.game.world.GetRoomByPoint(Destination, false);

		if (room == null) return false;

		return room.Building.OutsideDoors.Any(
			d => Vector3.Distance(d.Instance.transform.position, transform.position) <= NpcBehaviour.SpeedUpNearDoorDistance);

	}

	private bool Suffer()
	{
		var suffersUnderLight = SuffersUnderLight();
		// Light is checked first, so heroLeaveFrom is refreshed even when temperature alone would
		// suffice.
		var suffer = suffersUnderLight || SuffersTemperature();

		// Fearless NPCs only show fear and keep their current behaviour.
		if (NpcBehaviour.FearLess)
		{
			FakeFear = suffer;

			return false;
		}

		// Callers must return after true, since the behaviour has just switched.
		if (suffer) CurrentBehaviour = leaveSuffering;

		return suffer;
	}

	private bool HeroWithFlashlight(CharacterEntity entity)
	{
		// The flashlight test works on the XZ plane.
		var pos = new Vector2(transform.position.x, transform.position.z);

		return entity.Instance.IsInFlashlight(pos, NpcBehaviour.FlashlightDistance) && Locator.IsVisible(entity);
	}

	private bool SuffersUnderLight()
	{
		if (NpcBehaviour.LightSensitive)
		{
			// Если аномалия находится в помещении, то никаких сносок, обязана страдать и убегать
			if (Entity.CurrentRoom != null && Entity.CurrentRoom.IsLightOn) return true;

			// Если герой выкючил фанарик, то аномалия больше не убегает
			var hero = R.game.world.squad.Heroes.FirstOrDefault(HeroWithFlashlight);

			if (hero != null)
			{
				// The hero's light action fires only when a different hero starts lighting the
				// NPC.
				if (heroLeaveFrom != hero.Instance)
				{
					hero.HandleAction(NpcBehaviour.HeroLightAction);
				}

				heroLeaveFrom = (Hero)hero.Instance;

				return true;
			}

			heroLeaveFrom = null;
		}

		return false;
	}

	private bool SuffersTemperature()
	{
		return NpcBehaviour.TemperatureSensitive && NpcBehaviour.Temperature.IsMet(Entity.EnvironmentTemperature);
	}

	/// <summary>
	/// Acts only on changes in hover state, so time is scaled once per hover, not every frame.
	/// </summary>
	private void UpdateTimeScale()
	{
		bool isMouseOver = Locator.IsHighlighted && IsMouseOver();

		if (isMouseOver && !isTimeFreezed)
		{
			FreezeTime();

			isTimeFreezed = true;
		}
		else if (!isMouseOver && isTimeFreezed)
		{
			RestoreTime();

			isTimeFreezed = false;
		}
		}
	private void FreezeTime()
	{
		if (isTimeFreezed) return;

		// Runs while the flag is still false; UpdateTimeScale sets it right after.
		R.game.scheduler.ScaleTime(NpcBehaviour.TimeScale);
		}
	private void RestoreTime()
	{
		if (!isTimeFreezed) return;

		R.game.scheduler.ScaleTime(1.0f);
	}

	/// <summary>
	/// Red is the anomaly radius, blue the pursuit radius around the hero, and green each task's
	/// search radius.
	/// </summary>
	protected override void DrawGizmos()
	{
		if (IsFallen || Entity == null) return;

		Gizmos.color = Color.red;

		Gizmos.DrawWireSphere(transform.position, NpcBehaviour.AnomalyDistance);

		if (HeroToPursuit != null)
		{
			Gizmos.color = Color.blue;

			Gizmos.DrawWireSphere(HeroToPursuit.InstancePos, NpcBehaviour.PursuitHeroDistance);
		}

		Gizmos.color = Color.green;

		foreach (var task in tasks)
		{
			Gizmos.DrawWireSphere(transform.position, task.Distance);
		}
	}

	/// <summary>
	/// Picks random points on the building's border grid shape and converts cells to world units,
	/// until a path can be prepared or the attempt limit is reached.
	/// </summary>
	private void PursuitBuilding(BuildingShape building)
	{
		var shape = new GridShape(building.border);

		// do not pursuit inside of building squares, only borders.
		shape.Extrude(-1);

		var position = Vector3.zero;

		var attempt = 0;

		do
		{
			Vector2 point = shape.GetRandomPointOn(R.game.world.Random);

			// Grid coordinates map x to world X and y to world Z, scaled by the cell size.
			position = new Vector3(point.x, 0.0f, point.y) * B.worldGeneration.ArcticBaseConfig.GridCellSize;

			if (attempt > maxAttemptsCount)
			{
				LogModule<LogModuleConfigs.Global>.e("NPC pursuit building failed. Attempts count reached.");

				return;
			}

			attempt++;
		}
		while (!PreparePaths(position, false));

		SetAgentNextPath();
	}

	public override void NotifyToSwitchOnOffFlashlight(RoomEntity room, bool isOn)
	{
		// Only state changes for the room the NPC is in update its lights.
		if (Entity.IsFhashlightOn == isOn) return;

		if (Entity.CurrentRoom == room)
		{
			Entity.IsFhashlightOn = isOn;

			if (isOn) Locator.AddLights();
			else Locator.RemoveLights();
		}
	}
	/// <summary>
	/// Stops the timed Kill, starts the disappearance, and undoes any time slowdown. A null
	/// behaviour runs the current OnExit, so running tasks are stopped.
	/// </summary>
	protected override void OnAnabiosis()
	{
		if (NpcBehaviour.Disappearance == Balance.NPCBehaviour.DisappearanceType.Time) CancelInvoke("Kill");

		StartCoroutine(WaitForDisappearance());

		InputController.OnMouseClicked -= RestoreTime;
		RestoreTime();

		CurrentBehaviour = null;
	}

	protected override void DestroySelf()
	{
		R.game.world.squad.RemoveCharacter(Entity);
	}
	private IEnumerator WaitForDisappearance()
	{
		// The collider stays off until the replacement model is in place.
		var collider = GetComponent<SphereCollider>();

		collider.enabled = false;

		if (NpcBehaviour.DisappearanceSound != null)
		{
			AudioSourceCreator.PlaySound(SoundManager.Instance, gameObject, NpcBehaviour.DisappearanceSound, false);
		}

		// Waits for the current animation to finish and any transition to end before triggering
		// death.
		yield return new WaitWhile(() => Animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f || Animator.IsInTransition(0));

		Animator.SetTrigger("death");

		// Without a remains model, the anomaly fades out and is destroyed once dead.
		if (NpcBehaviour.Samples == null)
		{
			yield return new WaitUntil(() => IsDead);

			Model.GetComponentInChildren<Light>().DOIntensity(0.0f, disappearanceFadeTime);

			Model.DOFade(0.0f, disappearanceFadeTime);

			Destroy(gameObject, disappearanceFadeTime);

			yield break;
		}

		var newModel = Instantiate(NpcBehaviour.Samples.asset);
		newModel.SetParent(modelHolder);

		newModel.transform.localPosition = Vector3.zero;
		newModel.transform.localEulerAngles = Vector3.zero;

		// The new model starts fully transparent; one frame later it fades in while the old one
		// fades out.
		newModel.DOFade(0.0f, 0.0f);

		yield return null;

		newModel.DOFade(1.0f, disappearanceFadeTime);

		Model.GetComponentInChildren<Light>().DOIntensity(0.0f, disappearanceFadeTime);

		Model.DOFade(0.0f, disappearanceFadeTime);

		yield return new WaitForSeconds(disappearanceFadeTime);

		Model.SetActive(false);

		Model = newModel;

		// The collider is re-enabled with a fixed size centred on the new model.
		collider.enabled = true;
		collider.radius = 0.5f;
		collider.center = Vector3.zero;

		// Highlighting is rebuilt so it covers the swapped model.
		GetComponent<Highlighter>().ReinitMaterials();
	}
}
