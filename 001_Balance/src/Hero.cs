/*
 * Drives one squad hero on top of Character: per-frame upkeep of breath vapour, jacket frost,
 * camera frost, sounds, the selection circle and item-exchange buttons, plus nav-mesh movement to
 * clicked points or task interaction points. Move requests from SetTargetPoint and SetTargetPoints
 * only store a callback, which WaitUntilCanMove runs once CanMove is true. OnUpdate then polls
 * UpdateAgentTask until the point is reached or OnInvalidDestination takes over. When no path
 * exists, OnInvalidDestination uses HighlightDoor and PathFallback to either point at a locked
 * door or chain path segments door by door into the shared paths queue. Fall handling places the
 * body in a free spot, flashlight coroutines follow room lighting, and LateUpdate blends the walk
 * gait and turn animations against the cursor direction.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System;
using System.Text;
using Balance;
using UniLinq;
using LogModuleConfigs;

public class Hero : Character
{
	#region Consts

	/// <summary>
	/// Thresholds on the shader's _FrostFactor: FrostJacket stops raising it at frostConst or above
	/// and stops lowering it at defrostConst or below.
	/// </summary>
	const float frostConst = .97f, defrostConst = .01f;
	/// <summary>
	/// Used as the long side of the probe boxes, the vertical z of the body box in
	/// ChooseCoolPositionToDie and the y of the waypoint box in ShiftTargetFromProps.
	/// </summary>
	const float almostRoofHeightTwice = 5.2f;
	/// <summary>
	/// Takes one argument, the entity name, and is logged whenever the candidate interaction points
	/// run out.
	/// </summary>
	const string noPointsRemain = "Hero {0} has invalid destination because no one interaction point is reachable.";
	const float flashlightMaxScatter = 90f;
	#endregion
	#region Prop Fields

	[SerializeField]
	int selectedPriority;
	[SerializeField] string headBone;
	[SerializeField] string jacketBone;
	[SerializeField] string sweaterBone;
	[SerializeField] string modelBone;
	[SerializeField] UnityEngine.GameObject modelBreath;
	[SerializeField] UnityEngine.GameObject[] footSpawners;
	[SerializeField] string[] footBones;
	/// <summary>
	/// Compared squared against the hero-to-cursor distance in ShouldFollowMouse.
	/// </summary>
	[SerializeField] float distToFollowMouse;
	/// <summary>
	/// Tolerance in degrees around 180 for DeltaAngleToCursor inside which running speed is allowed
	/// while following the mouse.
	/// </summary>
	[SerializeField] float runAngleToMouse;
	[SerializeField] UnityEngine.GameObject modelSelectionCircle;
	[SerializeField] SpriteRenderer redCircle;
	/// <summary>
	/// Compared squared in CanShareWithHero.
	/// </summary>
	[SerializeField] float distanceToExchange;
	/// <summary>
	/// The Warmth stat below this value turns on breath vapour, breath sound and Freeze in
	/// OnUpdate.
	/// </summary>
	[SerializeField] float warmTemperature;

	/// <summary>
	/// Holds one instantiated UI button per hero currently within exchange reach.
	/// PrepareButtonsToExchange keeps it in step with the squad each frame and destroys a button
	/// whenever its entry is removed.
	/// </summary>
	Dictionary<CharacterEntity, UnityEngine.UI.Button> heroesToExchange = new Dictionary<CharacterEntity, UnityEngine.UI.Button>();
	/// <summary>
	/// Stays non-null while ChooseCoolPositionToDie runs, so OnSetColliderAngle cannot start a
	/// second copy.
	/// </summary>
	Coroutine choosePositionToDie;
	CharacterHighlight highlight;
	UnityEngine.GameObject modelBreathInstance;
	#endregion

	#region Properties

	public ItemsPoolComponent ItemsPool { get; private set; }
	/// <summary>
	/// The setter moves the SetTargetPointOnFloor subscription from the old roof's room to the new
	/// one, so only the last clicked roof room can fire it; assigning null just unsubscribes.
	/// </summary>
	RoofTile RoofClicked
	{
		get { return roofClicked; }
		set
		{
			if (roofClicked != null)
				roofClicked.Room.OnReached -= SetTargetPointOnFloor;
			roofClicked = value;
			if (roofClicked != null)
				roofClicked.Room.OnReached += SetTargetPointOnFloor;
		}
	}
	TaskLighter taskLighter;
	AudioSource breathAudioSource;
	SoundConfig breathSounds;
	AudioSource snoreAudioSource;
	SoundConfig snoreSounds;
	RoofTile roofClicked;
	RoomEntity targetRoom;
	GameObject chemicalProtection;
	
	/// <summary>
	/// Cleared by ResetAnimBeforeMoving on each new destination and read by UpdateAgentPathComplete
	/// and OnInvalidDestination to trigger a path rebuild after entering a room.
	/// </summary>
	public bool NewRoomReached { get; set; }
	Vector3 roofClickedPos;
	/// <summary>
	/// Set after a destination was already handled directly (click path built at once, or a
	/// repair). While set, UpdateAgentSound plays no click, SetTarget leaves the marker alone and
	/// SetNewDestinationPoint fails without sound.
	/// </summary>
	bool avoidResetTarget;
	/// <summary>
	/// Eased each frame by UpdateCameraFrost toward a temperature-based target.
	/// </summary>
	public float cameraFrostValue = 0f;

	/// <summary>
	/// True while the hero is Busy without an active task and has a flashlight; SetTargetPoint then
	/// builds the path immediately instead of waiting for CanMove.
	/// </summary>
	public bool TakeFlashlight
	{
		get { return CurrentState == CharacterState.StateType.Busy && Entity.ActiveTask == null && HasFlashlight; }
	}
	public override bool IsRunning
	{
		// Running only counts outdoors or in a lit room, so dark rooms force walking speed.
		get { return base.IsRunning && (Entity.CurrentRoom == null || Entity.CurrentRoom.IsLightOn); } 
	}
	public override bool Goes
	{
		// Under manual control the selected hero counts as moving even without an agent path.
		get { return base.Goes || IsThisSelected && InputController.IsManualControl; }
	}
	public bool ShouldFollowMouse
	{
		get
		{
			// No mouse following during a zone transition.
			if (SceneObj<GamePanel>.SceneInstance.NextZoneTransition)
				return false;

			// Cursor must be within distToFollowMouse, compared squared to avoid a square root.
			bool condicionlsNear = (transform.position - InputController.MouseWorldPos).sqrMagnitude < distToFollowMouse * distToFollowMouse;
			return  IsThisSelected
				&& condicionlsNear 
				&& !IsRunning 
				&& HasFlashlight 
				&& !(Fear && Goes)
				&& Carried == null;
		}
	}
	public override float CurrentSpeed
	{
		get
		{
			// Run speed applies only when |DeltaAngleToCursor| is within runAngleToMouse of 180,
			// the value BlendGait maps to the forward gait, or when the mouse isn't being
			// followed. Example: runAngleToMouse 30 and a delta of 160 give |160−180| = 20 < 30,
			// so a running hero keeps runSpeed.
			bool angleToMouseIs180 = Mathf.Abs(Mathf.Abs(DeltaAngleToCursor) - 180) < runAngleToMouse 
				|| !ShouldFollowMouse;
			return (IsRunning && angleToMouseIs180 ? runSpeed : walkSpeed)
				* Entity.speedModifier;
		}
	}
	/// <summary>
	/// Needs OnModelInit to have found taskLighter; the value is the radius of its SphereCollider.
	/// </summary>
	public float TaskLighterRadius
	{
		get { return taskLighter.GetComponent<SphereCollider>().radius; }
		set { taskLighter.GetComponent<SphereCollider>().radius = value; }
	}
	bool damageSoundPlays;

	float counterFrost = 0;
	float counterDefrost = 0;
	public float FlashlightAngle
	{
		get { return Animator.GetFloat("flashlightAngle"); }
		set { Animator.SetFloat("flashlightAngle", value); }
	}
	/// <summary>
	/// The selected, moving hero gets selectedPriority so its agent is ranked apart from the
	/// others.
	/// </summary>
	protected override int Priority { get { return IsThisSelected && Goes ? selectedPriority : base.Priority; } }
	#endregion

	/// <summary>
	/// Found in OnInitialize by bone name; each falls back to the hero's own transform when the
	/// bone is missing.
	/// </summary>
	Transform jacket;
	Transform model;
	Transform sweater;

	public HeroDestinationMarker Target { get; private set; }

	/// <summary>
	/// Remaining candidate interaction points for the current task; UpdateAgentTaskPoints drops the
	/// failed TargetPoint and retries with what is left.
	/// </summary>
	List<InteractionPoint> points;
	/// <summary>
	/// Only one WaitUntilCanMove runs at a time; later requests replace onCanMoveCallback, so the
	/// newest order is the one executed.
	/// </summary>
	Coroutine waitToStartMoveCoroutine;
	Action onCanMoveCallback;
	bool goesToTask;
	/// <summary>
	/// The task started by OnReachedInteractionPoint when the chosen point is reached.
	/// </summary>
	TaskInstance onReachedTask;

	/// <summary>
	/// Door currently lit by HighlightDoorRoutine; OnDisable uses it to undo the lights.
	/// </summary>
	DoorEntity highligtedDoor;
	Coroutine highlightedRoutine;
	Coroutine switchFlashlightCoroutine;

	/// <summary>
	/// Lets LateUpdate snap the gait on the first frame of movement instead of blending.
	/// </summary>
	protected bool goesOnLastFrame;
	protected bool hasActiveTaskOnLastFrame;
	protected Coroutine turnCoroutine;
	protected Coroutine gaitCoroutine;
	/// <summary>
	/// Animator layer index read in OnAnimatorInit and used by the turn animation methods.
	/// </summary>
	int turnLayer;

	#region MonoBehaviour

	/// <summary>
	/// Subscriptions to the static input events are removed again in DestroySelf.
	/// </summary>
	void Awake()
	{
		InputController.OnSwitchManualControl += SwitchManualControl;
		InputController.OnCharacterManualControl += ManualControl;
	}

	protected override void DestroySelf()
	{
		InputController.OnSwitchManualControl -= SwitchManualControl;
		InputController.OnCharacterManualControl -= ManualControl;
		InputController.RemoveCharacterButton(this);
		// The drum icon is removed only when a game panel exists in the scene.
		if(SceneObj<GamePanel>.SceneInstanceSilent != null)
		{
			SceneObj<GamePanel>.SceneInstance.Drum.RemoveIcon(this);
		}
	}
	/// <summary>
	/// The target is the current room's temperature, or FrozenMinTemperature outdoors, mapped
	/// through TransparanseByTemperature. The value moves at most deltaTime/CameraFrozenTime per
	/// frame, so a full 0→1 change takes CameraFrozenTime seconds; with 2 s and a 0.02 s frame the
	/// step is 0.01.
	/// </summary>
	void UpdateCameraFrost()
    {
		var room = Entity.CurrentRoom;
		var frostedSettings = B.gameSettings.visual.Frozen;
		float target = room != null ? room.Temperature : frostedSettings.FrozenMinTemperature;
		target = frostedSettings.TransparanseByTemperature(target);

		float dif = UnityEngine.Time.deltaTime / frostedSettings.CameraFrozenTime;
		cameraFrostValue = UnityEngine.Mathf.MoveTowards(cameraFrostValue, target, dif);
    }
	protected override void OnUpdate()
	{
		// Agent-driven movement runs only outside manual control; manual movement arrives through
		// the ManualControl event instead.
		if (!InputController.IsManualControl && CanMove)
		{
			AgentControl();
			UpdateAgentTask();
		}
		if (modelBreathInstance != null && !IsFallen)
		{
			// Below warmTemperature the vapour object and looping breath sound are on, and Freeze
			// follows the same flag unless the hero is being carried.
			bool beHot = Entity.stats[StatType.Warmth].value < warmTemperature;
			modelBreathInstance.SetActive(beHot);
			ActivateBreathSound(beHot);

			if (Carried == null)
				Freeze = beHot;
		}
		// After a fall the breath audio source is destroyed every frame, so ActivateBreathSound's
		// null check allows a new one only after recovery.
		if (IsFallen)
			Destroy(breathAudioSource);
		FrostJacket();
		modelSelectionCircle.SetActive(IsThisSelected && CanMove && IsVisible);
		ActivateSnoreSound();
		UpdateCameraFrost();
		redCircle.SetActive(damageIcon != null);
		PrepareButtonsToExchange();
	}
	/// <summary>
	/// The red blink runs on every call, but a new damage sound starts only after the previous one
	/// ended; Invoke clears damageSoundPlays after the returned clip length.
	/// </summary>
	protected override void OnDamageIconAppears()
	{
		SceneObj<GamePanel>.SceneInstance.BlinkHeroRedBack(this, true);
		if (damageSoundPlays)
			return;
		damageSoundPlays = true;
		SoundConfig soundConfig = Entity.Description.isWomen ? B.gameSettings.soundSettings.womanDamageSound : B.gameSettings.soundSettings.manDamageSound;
		var clipLenght = AudioSourceCreator.PlaySound(SoundManager.Instance, gameObject, soundConfig, false);

		Invoke(nameof(DamageSoundStop), clipLenght);
	}
	void DamageSoundStop()
    {
		damageSoundPlays = false;
	}

    /// <summary>
    /// Clears frost at once on the jacket and sweater materials, unlike FrostJacket, which steps it
    /// gradually.
    /// </summary>
    public void DefrostJacket()
    {
        if (jacket != null)
        {
            var render = jacket.GetComponent<SkinnedMeshRenderer>();
            if (render != null && render.material.HasProperty("_FrostFactor"))
            {
                render.material.SetFloat("_FrostFactor", 0);
            }
        }
        if (sweater != null)
        {
            var render = sweater.GetComponent<SkinnedMeshRenderer>();
            if (render != null && render.material.HasProperty("_FrostFactor"))
            {
                render.material.SetFloat("_FrostFactor", 0);
            }
        }
    }
    /// <summary>
    /// Outdoors (no current room) each renderer under model whose material has _FrostFactor gains
    /// deltaTime/appearSnowTime per frame. Indoors it loses deltaTime/disappearSnowTime, but only
    /// once EnvironmentTemperature reaches defrostTemperature. Example: appearSnowTime 10 and a
    /// 0.02 s frame add 0.002 per frame, about 485 frames from 0 to the 0.97 stop. Reading
    /// renderer.material gives each renderer its own material instance, so heroes frost
    /// independently.
    /// </summary>
    void FrostJacket()
    {
        if (Entity == null)
            return;
		bool activate = Entity.CurrentRoom == null;
		var renders = model.GetComponentsInChildren<SkinnedMeshRenderer>();
		float speed = 0f;
		if (activate)
			speed = Time.deltaTime / B.gameSettings.jacketSettings.appearSnowTime;
		else
			speed = Time.deltaTime / B.gameSettings.jacketSettings.disappearSnowTime;
		foreach (var render in renders)
        {
            bool rendHasFrost = render.material.HasProperty("_FrostFactor");
            activate = activate && rendHasFrost;
            if (!rendHasFrost)
                continue;
            float rendFrostfactor = render.material.GetFloat("_FrostFactor");
            if (activate)
            {
                if (rendFrostfactor >= frostConst)
					rendFrostfactor = 1;
				else
					render.material.SetFloat("_FrostFactor", rendFrostfactor + speed);
            }
			else if(Entity.EnvironmentTemperature >= B.gameSettings.jacketSettings.defrostTemperature)
            {
				if (rendFrostfactor <= defrostConst)
					rendFrostfactor = 0;
				else
					render.material.SetFloat("_FrostFactor", rendFrostfactor - speed);
			}
        }
    }

    /// <summary>
    /// At most one looping 3D breath source exists; it is created on the vapour object only when
    /// clips exist and the hero is awake, and its game object is destroyed when breathing turns
    /// off.
    /// </summary>
    void ActivateBreathSound(bool isActive)
	{
		if (isActive)
		{
			if (breathAudioSource == null && breathSounds.clips.Count > 0 && !Entity.IsSleep)
			{
				breathAudioSource = AudioSourceCreator.Create3DAudioSource(modelBreathInstance.gameObject);
				SoundManager.Instance.PlaySound(breathAudioSource, breathSounds, true);
			}
		}
		else if (breathAudioSource != null)
		{
			Destroy(breathAudioSource.gameObject);
		}
	}
	/// <summary>
	/// Works like ActivateBreathSound but follows Entity.IsSleep, attaching the snore source to the
	/// hero itself.
	/// </summary>
	void ActivateSnoreSound()
	{
		if (Entity.IsSleep)
		{
			if (snoreAudioSource == null && snoreSounds.clips.Count > 0)
			{
				snoreAudioSource = AudioSourceCreator.Create3DAudioSource(gameObject);
				SoundManager.Instance.PlaySound(snoreAudioSource, snoreSounds, true);
			}
		}
		else if (snoreAudioSource != null)
		{
			Destroy(snoreAudioSource.gameObject);
		}
	}
	/// <summary>
	/// A deselected hero drops all exchange buttons. A selected one rebuilds the set of reachable
	/// heroes each frame, destroys buttons for heroes that left the set and creates one for each
	/// newcomer. Each button is parented into the inventory button's radial layout and opens the
	/// exchange window between the two item pools.
	/// </summary>
	void PrepareButtonsToExchange()
	{
		if (!IsThisSelected)
		{
			if (heroesToExchange.Count > 0)
			{
				foreach (var keyValue in heroesToExchange)
				{
					Destroy(keyValue.Value.gameObject);
				}
				heroesToExchange.Clear();
			}
			return;
		}
			
		// Heroes are CharacterEntity objects, so Except compares entities directly against the
		// dictionary keys.
		var heroesShare = R.game.world.squad.Heroes.FindAll(CanShareWithHero);
		var heroesToRemove = heroesToExchange.Keys.Except(heroesShare).ToList();
		foreach (var hero in heroesToRemove)
		{
			Destroy(heroesToExchange[hero].gameObject);
			heroesToExchange.Remove(hero);
		}
		foreach (var hero in heroesShare)
		{
			if (heroesToExchange.ContainsKey(hero))
				continue;
				
			var newButton = Instantiate(B.res.prefabs.HeroButton.asset);
			heroesToExchange.Add(hero, newButton);
			((UnityEngine.UI.Image)newButton.targetGraphic).sprite = (Sprite)hero.Description.icon;

			// Captured once here so the click handler opens the exchange with this hero's pool
			// even if the button outlives the frame.
			var instance = (Hero)hero.Instance;
			newButton.onClick.RemoveAllListeners();
			newButton.onClick.AddListener(() => 
			{
				SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
				SceneObj<GamePanel>.SceneInstance.ShowExchange(ItemsPool, instance.ItemsPool);
				SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.exchangedWindowCloseSound);
			});
			
			newButton.SetParent(SceneObj<GamePanel>.SceneInstance.InventoryButton.GetComponentInChildren<UnityEngine.UI.Extensions.RadialLayout>());
		}
	}
	/// <summary>
	/// Excludes itself, fallen heroes, heroes in another room, heroes beyond distanceToExchange
	/// (squared compare) and heroes busy with a task.
	/// </summary>
	bool CanShareWithHero(CharacterEntity hero)
	{
		return hero != Entity 
			&& !hero.Instance.IsFallen
			&& hero.room == Entity.room 
			&& (hero.Instance.transform.position - transform.position).sqrMagnitude <= distanceToExchange * distanceToExchange
			&& hero.ActiveTask == null;
	}
	#endregion

	/// <summary>
	/// Adds the starting outerwear, tool weapon and accessory to the inventory. Outerwear and
	/// accessory are attached by taking the last inventory slot, which relies on AddItems appending
	/// at the end. The default outerwear is skipped.
	/// </summary>
	protected override void OnAmmunitionInit()
	{
		if (Entity.CurrentOuterwear != null && Entity.CurrentOuterwear != B.worldGeneration.DefaultOuterwear)
		{
			var outerWear = new ItemInstance(Entity.CurrentOuterwear, 1);
			Entity.Items.AddItems(outerWear, false);
			Ammo.AttachOuterwear(Entity.Items[Entity.Items.ItemsCount - 1], Entity.Items, true);
		}
		if (Entity.CurrentToolWeapon != null)
		{
            Entity.Items.AddItems(Entity.CurrentToolWeapon, false);
		}
		if (Entity.CurrentAccessory != null)
		{
			var accessory = new ItemInstance(Entity.CurrentAccessory, 1);
			Entity.Items.AddItems(accessory, false);
			Ammo.AttachAccessory(Entity.Items[Entity.Items.ItemsCount - 1]);
		}
    }

	/// <summary>
	/// The vapour prefab is parented to the head bone, or to the hero root when the bone is
	/// missing, with zeroed local pose.
	/// </summary>
	void BreathInit()
	{
		if (modelBreath == null || headBone == null)
			return;

		var headTransform = Model.transform.FindChildRecursively(this.headBone)
			?? transform;
		
		modelBreathInstance = Instantiate(modelBreath);
		modelBreathInstance.SetParent(headTransform);
		modelBreathInstance.transform.localPosition = Vector3.zero;
		modelBreathInstance.transform.localEulerAngles = Vector3.zero;
	}
	/// <summary>
	/// footSpawners[i] is paired with footBones[i], so footSpawners needs at least as many entries
	/// as footBones.
	/// </summary>
	void FootSpawnersInit()
	{
		if (footSpawners == null || footBones == null)
			return;

		for (int i = 0; i < footBones.Length; i++)
		{
			string bone = footBones[i];
			var boneTransform = Model.transform.FindChildRecursively(bone)
				?? transform;
			var instance = (GameObject)Instantiate(footSpawners[i]);
			instance.transform.SetParent(boneTransform.transform, false);
			instance.GetComponent<FootStepSpawner>().character = this;
		}
	}

	/// <summary>
	/// Albedo and frost textures are always replaced; normal maps change only when the jacket
	/// config returns one, so otherwise the previous map stays.
	/// </summary>
	public void ChangeJacket(Outerwear outerwear)
	{
		if (Entity == null)
			return;
		
		var charTransform = Model.transform.FindChildRecursively(jacketBone)
			?? transform;
		var charRenderer = charTransform.GetComponent<SkinnedMeshRenderer>();
		if (charRenderer != null)
		{
			charRenderer.material.SetTexture("_Albedo", Entity.Description.jacketConfig.GetJacketTexture(outerwear));
			charRenderer.material.SetTexture("_FrostAlbedo", Entity.Description.jacketConfig.GetSnowTexture(outerwear));
			var normal = Entity.Description.jacketConfig.GetNormalMap(outerwear);
			if (normal != null)
            {
				charRenderer.material.SetTexture("_NormalMap", normal);
            }
			normal = Entity.Description.jacketConfig.GetFrostNormalMap(outerwear);

			if (normal != null)
			{
				charRenderer.material.SetTexture("_FrostNormalMap", normal);
			}
		}
		else
			LogModule<Global>.e("jacketBone not found");
	}

	/// <summary>
	/// The hero's own items are merged into the squad inventory, then Entity.Items is pointed at
	/// that shared container, so all squad members read and write one inventory.
	/// </summary>
	public void AddHeroToSquad()
	{
		if (Entity.Items != null && Entity.Items != R.game.world.squad.Items)
			foreach (var item in Entity.Items.ReadableItems)
				R.game.world.squad.Items.AddItems(item, true);
		
		Entity.Items = R.game.world.squad.Items;
		CtorItemsPoolComponent();
		Entity.IsInSquad = true;
		SetDrumIcon();
		InputController.AddCharacterButton(this);
	}
	/// <summary>
	/// The suit is instantiated under the model and each of its skinned meshes is rebound to the
	/// hero's skeleton by CopyBones. The suit's own rig root is then destroyed, so only the hero's
	/// bones animate it.
	/// </summary>
	void InitChemicalProtection()
	{
		if (Entity.Description.chemicalProtection == null)
			return;

		if (Entity.Description.chemicalProtection.asset == null)
			return;

		var bones = Model.transform.FindChildRecursively("anim_globalMove01").gameObject;
		chemicalProtection = Instantiate(Entity.Description.chemicalProtection.asset) as GameObject;
		chemicalProtection.SetParent(Model);
		chemicalProtection.transform.localPosition = Vector3.zero;
		chemicalProtection.transform.localRotation = Quaternion.identity;
		var smrs = chemicalProtection.GetComponentsInChildren<SkinnedMeshRenderer>();
		smrs.ForEach(skm =>
		{
			InheritSkinnedMeshPose.CopyBones(skm, bones);
		});

		var globalMove = chemicalProtection.transform.FindChildRecursively("anim_globalMove01").gameObject;
		Destroy(globalMove);

		chemicalProtection.name = "ChemicalProtection";
	}
	protected override void OnModelInit()
	{
		taskLighter = GetComponentInChildren<TaskLighter>(true);
		// The lighter's trigger sphere is put on Ignore Raycast so it does not catch the cursor
		// rays used for clicks.
		taskLighter.gameObject.SetLayerRecursively("Ignore Raycast");
		taskLighter.Holder = this;
		TaskLighterRadius = B.worldGeneration.aroundVisibleDistance;
		highlight = GetComponent<CharacterHighlight>();
		InitChemicalProtection();
	}

	protected override void OnAnimatorInit()
	{
		turnLayer = Animator.GetLayerIndex("Turn");
	}

	/// <summary>
	/// When appearance is false the hero joins the squad here; ItemsPool is then rebuilt again
	/// below, which CtorItemsPoolComponent allows. A non-zero stored TaskLighterRadius overrides
	/// the default set in OnModelInit.
	/// </summary>
	protected override void OnInitialize(bool appearance)
	{
		if (!appearance)
			AddHeroToSquad();

		BreathInit();
		FootSpawnersInit();
		jacket = Model.transform.FindChildRecursively(jacketBone) ?? transform;
		model = Model.transform.FindChildRecursively(modelBone) ?? transform;
		sweater = Model.transform.FindChildRecursively(sweaterBone) ?? transform;
		CtorItemsPoolComponent();
		if (Entity.TaskLighterRadius != 0f)
			TaskLighterRadius = Entity.TaskLighterRadius;
		Target = Instantiate(B.worldGeneration.CharacterTarget.asset);
		RemoveSelection();
		var soundSettings = B.gameSettings.soundSettings;
		breathSounds = Entity.Description.isWomen ? soundSettings.womensBreathSounds : soundSettings.mensBreathSounds;
		snoreSounds = Entity.Description.isWomen ? soundSettings.womensSnoreSounds : soundSettings.mensSnoreSounds;
	}

	protected override void OnReanimate()
	{
		if (modelBreathInstance != null)
			modelBreathInstance.SetActive(true);
		FlashlightOn();
	}

	protected override void OnAnabiosis()
	{
		if (modelBreathInstance != null)
			modelBreathInstance.SetActive(false);
		FlashlightOff();
		taskLighter.gameObject.SetActive(false);
		// Checked after the lights are off, since this hero's anabiosis can end the game.
		R.game.world.squad.CheckGameOver(Entity);
	}

	/// <summary>
	/// Any non-zero angle means the body is being laid down; the turn animation stops and the
	/// placement coroutine starts once.
	/// </summary>
	protected override void OnSetColliderAngle(float angle)
	{
		if (angle != 0f)
		{
			SwitchOffAnimation();
			if (choosePositionToDie == null)
				choosePositionToDie = StartCoroutine(ChooseCoolPositionToDie());
		}
	}
	protected override void OnAliveStarted()
	{
		FlashlightOff();
	}

	protected override void OnAliveCompleted()
	{
		FlashlightOn();
	}

	/// <summary>
	/// The component is added once; Ctor re-binds it on every call, so it can follow an inventory
	/// swap from AddHeroToSquad.
	/// </summary>
	void CtorItemsPoolComponent()
	{
		if (ItemsPool == null)
			ItemsPool = gameObject.AddComponent<ItemsPoolComponent>();
		ItemsPool.Ctor(Entity.Items, Entity.Description.Caption, Entity, Entity.Description.icon.asset);
	}

	/// <summary>
	/// Waits until the hero is in anabiosis and base layer 0 is not blending, so the clip read
	/// below is the fall clip. The Locator stays off until the body has been moved.
	/// </summary>
	IEnumerator ChooseCoolPositionToDie()
	{
		yield return new WaitUntil(() => IsInAnabiosis && !Animator.IsInTransition(0));

		Locator.SetActive(false);

		var clips = Animator.GetCurrentAnimatorClipInfo(0);
		float length = clips.Any() ? clips.First().clip.length : 0;

		var capsule = GetComponent<CapsuleCollider>();
		var placeHolder = new GameObject("HeroPlaceHolder");
		// The placeholder sits at the capsule centre in world space; pitching it 90° makes the
		// box's z its vertical extent.
		placeHolder.transform.position = transform.position + transform.rotation * capsule.center;
		placeHolder.transform.eulerAngles = new Vector3(90, transform.eulerAngles.y);

		var collider = placeHolder.AddComponent<BoxCollider>();
		collider.isTrigger = true;
		// Example: capsule radius 0.3 and height 1.8 give (0.6, 1.8, 5.4) + 0.3 = (0.9, 2.1, 5.7),
		// and z is then replaced by 5.2.
		collider.size = new Vector3(capsule.radius * 2, capsule.height, capsule.height * 3) + Vector3.one * capsule.radius;
		var size = collider.size;
		size.z = almostRoofHeightTwice;
		collider.size = size;
		// Every squad collider, including this hero's, is left out of the overlap test so heroes
		// never block each other's lying spot.
		var heroesColliders = R.game.world.squad.Characters
			.SelectMany(h => h.Instance.GetComponentsInChildren<Collider>(true));

		// Blocked means an active, non-trigger collider overlaps the box.
		Func<bool> isIntersect = () =>
		{
			var position = collider.transform.position;
			var rotation = collider.transform.rotation;
			var halfExtents = collider.size / 2f;
			var colliders = Physics.OverlapBox(position, halfExtents, rotation)
				.Except(heroesColliders)
				.Where(col => !col.isTrigger && col.gameObject.activeInHierarchy);
			if (B.worldGeneration.Editor.logHeroCoolPosToDie && colliders.Any())
			{
				var str = new StringBuilder($"Hero {Entity.name} intersects colliders while choose position to die:{Environment.NewLine}");
				colliders.ForEach(col => str.AppendLine(col.name));
				LogModule<Global>.i(str.ToString());
			}
			return colliders.Any();
		};
		// Inverse of the placement offset: the root position that would put the capsule centre at
		// the placeholder.
		Func<Vector3> legsPosition = () =>
		{
			return placeHolder.transform.position - placeHolder.transform.rotation * capsule.center;
		};

		Action debugPosition = () =>
		{
			Debug.DrawRay(legsPosition(), Vector3.up * collider.size.z / 2, Color.red);
		};

		var center = collider.transform.position;

		// Each attempt widens the ring by half the capsule height and spaces samples so the arc
		// between them is about capsule.radius. Each sample tries yaw 0, 45, 90, 135 and 180 and
		// skips poses whose root falls in another room or outside the zone border. Example: height
		// 1.8 and radius 0.3 give a first ring of 0.9 with a 0.333 rad step (19 samples) and a
		// second of 1.8 with 38 samples.
		int attempts = B.ABC.IndoorConfig.AttempsCount;
		float radius = 0;
		float arcLen = capsule.radius;
		var intersection = isIntersect();
		while (attempts-- > 0 && intersection)
		{
			radius += capsule.height / 2;
			float step = arcLen / radius;
			for (float radians = 0; radians < 2 * Mathf.PI; radians += step)
			{
				var offset = new Vector3(Mathf.Cos(radians), 0, Mathf.Sin(radians));
				var position = center + offset * radius;
				placeHolder.transform.position = position;
				for (float angle = 0; angle <= 180; angle += 45)
				{
					placeHolder.transform.eulerAngles = new Vector3(90, angle);
					debugPosition();
					var legs = legsPosition();
					if (R.game.world.GetRoomByPoint(legs) != Entity.CurrentRoom
						||!R.game.world.CurrentZone.Shape.shape.border.ContainsPoint(B.ABC.ToGrid(legs)))
					{
						continue;
					}
					intersection = isIntersect();
					if (!intersection)
						break;
				}
				if (!intersection)
					break;
			}
		}
		// The intersection remains only when every ring was tried without a free pose. Otherwise
		// the body moves and turns into the free pose over the length of the current clip.
		if (intersection)
		{
			LogModule<Global>.e("Hero {0} can't choose cool position to die!", Entity.name);
		}
		else
		{
			debugPosition();
			// The move and turn take the fall clip's length, so the body slides into place while
			// the clip plays.
			transform.DOMove(legsPosition(), length);
			transform.DORotate(placeHolder.transform.eulerAngles, length);
		}
		Destroy(placeHolder);

		// The Locator returns only after the slide, and clearing the field lets a later fall run
		// the placement again.
		yield return new WaitForSeconds(length);

		Locator.SetActive(true);
		
		choosePositionToDie = null;
	}

	[Obsolete("Rigidbody does not guarantee that hero moves out of obstacles!")]
	IEnumerator AddRigidbody()
	{
		yield return new WaitUntil(() => IsInAnabiosis && !Animator.IsInTransition(0));

		Locator.SetActive(false);

		var angles = transform.localEulerAngles;
		if (!Mathf.Approximately(angles.x, 90f))
			SetColliderAngle(90f);

		// prepare rigidbody
		var rigidbody = gameObject.GetComponent<Rigidbody>();
		rigidbody.useGravity = false;
		rigidbody.isKinematic = false;
		rigidbody.constraints = RigidbodyConstraints.FreezePositionY
			| RigidbodyConstraints.FreezeRotationX
			| RigidbodyConstraints.FreezeRotationY
			| RigidbodyConstraints.FreezeRotationZ;
		
		// prepare collider
		var collider = gameObject.AddComponent<SphereCollider>();
		collider.isTrigger = false;
		
		var point = GetComponentsInChildren<InteractionPoint>(true)
			.Find(p => p.OnlyForTasks.Any() && !p.AnyAngle);
		var point_pos = point.transform.localPosition;
		var sphereCenter = new Vector3(point_pos.x, point.transform.localPosition.z, 0);

		float startRadius = 0f;
		float targetRadius = AgentRadius;

		var capsule = GetComponent<CapsuleCollider>();
		float startHeight = 0f;
		float targetHeight = capsule.height;
		var capsuleCenter = capsule.center;
		capsule.isTrigger = false;
		
		var animationInfos = Animator.GetCurrentAnimatorClipInfo(0);
		float length = animationInfos[0].clip.length;
		float time = 0f;
		do {

			time += Time.fixedDeltaTime;
			float ratio = time / length;
			
			// scale sphere
			collider.center = Vector3.Lerp(Vector3.zero, sphereCenter, ratio);
			collider.radius = Mathf.Lerp(startRadius, targetRadius, ratio);
			
			// scale capsule
			capsule.center = Vector3.Lerp(Vector3.zero, capsuleCenter, ratio);
			capsule.height = Mathf.Lerp(startHeight, targetHeight, ratio);
			capsule.radius = Mathf.Lerp(startRadius, targetRadius, ratio);

			yield return new WaitForFixedUpdate();
		} while (time < length);
		
		var heroesColliders = R.game.world.squad.Heroes
			.SelectMany(h => h.Instance.GetComponentsInChildren<Collider>(true));

		yield return new WaitWhile(() =>
		{
			if (rigidbody.IsSleeping())
				return false;
			
			IEnumerable<Collider> colliders = Physics.OverlapSphere(
				collider.transform.position, collider.radius);
			colliders = colliders.Except(heroesColliders);
			return colliders.Any(col => col.gameObject.activeInHierarchy);
		});

		capsule.isTrigger = true;
		rigidbody.isKinematic = true;
		Destroy(collider);

		Locator.SetActive(true);
		
		choosePositionToDie = null;
	}

	/// <summary>
	/// Waits for Idle before lighting up. Outside or in a dark room the flashlight turns on, except
	/// in the alien ship zone; the task lighter is re-enabled in every case.
	/// </summary>
	IEnumerator FlashlightOnStateIdle()
	{
		yield return new WaitUntil(() => CurrentState == CharacterState.StateType.Idle);
		var flashlight = Ammo.AccessoryObj as CursorFlashlight;
		if (flashlight != null && !R.game.world.isCurrentZoneAlienShip)
		{
			bool isOn = Entity.CurrentRoom == null || !Entity.CurrentRoom.IsLightOn;
			flashlight.SwitchRegime(isOn);
			flashlight.SwitchOnOff(isOn);
		}
		taskLighter.gameObject.SetActive(true);
	}

	void FlashlightOn()
	{
		StartCoroutine(FlashlightOnStateIdle());
	}

	/// <summary>
	/// Any pending SwitchFlashlight is cancelled first so it cannot turn the light back on; the
	/// Flashlight animator layer weight is dropped to 0.
	/// </summary>
	void FlashlightOff()
	{
		if (switchFlashlightCoroutine != null)
		{
			StopCoroutine(switchFlashlightCoroutine);
			switchFlashlightCoroutine = null;
		}
		var flashlight = Ammo.AccessoryObj as CursorFlashlight;
		if (flashlight != null)
		{
			flashlight.SwitchRegime(CursorFlashlight.FlashlightRegime.Forward);
			flashlight.SwitchRegime(CursorFlashlight.FlashlightRegime.Off);
			Animator.SetLayerWeight(Animator.GetLayerIndex("Flashlight"), 0);
		}
	}

	/// <summary>
	/// Unselected heroes keep following their agent; the selected one faces the input velocity and
	/// animates at CurrentSpeed.
	/// </summary>
	void ManualControl(Vector3 velocity, bool force)
	{
		if (!CanMove)
			return;
		
		if (!IsThisSelected)
		{
			AgentControl();
			return;
		}
		float speed = CurrentSpeed;
		transform.rotation = Quaternion.LookRotation(velocity);
		ControlMoveAnim(speed);
	}

	public override void ResetRotationAnimation()
	{
		SwitchOffAnimation();
		base.ResetRotationAnimation();
		if (gaitCoroutine != null)
		{
			StopCoroutine(gaitCoroutine);
			gaitCoroutine = null;
		}
	}

	/// <summary>
	/// Picks the nearest holder offering one of the description's start tasks. Holders that are not
	/// props are treated as characters, and the first matching task there is started through that
	/// holder's Locator.
	/// </summary>
	public void StartTask()
	{
		var startTasks = Entity.Description.StartTasks;
		if (startTasks == null || startTasks.Length == 0)
			return;
		var targetHolders = SearchForTargetHolder(startTasks);
		if (!targetHolders.Any())
		{
			LogModule<Global>.e("Impossible to find props to start any task for hero {0}!", Entity.Description.name);
			return;
		}
		var targetProp = targetHolders.FindMin(prop => (prop.InstancePos - transform.position).sqrMagnitude);
		var taskLocator = targetProp is PropsEntity ? ((PropsEntity)targetProp).Instance.Locator
			: ((CharacterEntity)targetProp).Instance.Locator;
		var taskInstance = targetProp.Tasks.Find(task => Entity.Description.StartTasks.Contains(task.task));
		taskLocator.StartTask(taskInstance, this);
	}

	void SetDrumIcon()
	{
		SceneObj<GamePanel>.SceneInstance.Drum.AddIcon(this);
	}

	#region Animation

	/// <summary>
	/// A delta of 180 is the forward case in BlendGait, so a teleport snaps gait and model rotation
	/// straight to forward.
	/// </summary>
	protected override void OnTeleport()
	{
		if (!IsFallen)
			BlendGait(180, true);
	}

	#endregion

	#region Path finding

	/// <summary>
	/// Nothing is done while the agent is off or still computing; a non-empty paths queue means a
	/// multi-segment route is being followed.
	/// </summary>
	void UpdateAgentTask()
	{
		if (!Agent.enabled || Agent.pathPending)
			return;

		UpdateAgentSound();

		if (paths.Any())
		{
			UpdateAgentPathPartial();
		}
		else
		{
			UpdateAgentPathComplete();
		}
	}

	/// <summary>
	/// StopAgent is set by SetNewDestinationPoint, so this plays one click on the first update
	/// after a plain move starts: an ok click when a full path or queued segments exist, otherwise
	/// the failure click. It then resets the flag.
	/// </summary>
	void UpdateAgentSound()
	{
		if (StopAgent && !avoidResetTarget && Entity.PotentialTask == null)
		{
			if (Agent.pathStatus == UnityEngine.NavMeshPathStatus.PathComplete || paths.Any())
				SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.moveToTargetClick);
			else
				SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.cantMoveToTargetClick);
		}
		StopAgent = false;
	}


	/// <summary>
	/// Order matters: a task usable at distance stops the agent first, a reached point comes next,
	/// and entering a new room without arriving hands over to OnInvalidDestination so it can
	/// rebuild routes.
	/// </summary>
	void UpdateAgentPathComplete()
	{
		if (CanPerformTaskAtDistance())
		{
			Agent.ResetPath();
			OnReachedInteractionPoint();
		}
		else if (IsTargetReached(true))
		{
			OnReachedInteractionPoint();
		}
		else if (NewRoomReached)
		{
			OnInvalidDestination();
		}
	}

	void UpdateAgentPathPartial()
	{
		// When UpdatePaths returns false, the current interaction point is given up and the next
		// candidate is tried.
		if (UpdatePaths())
			return;
		UpdateAgentTaskPoints();
	}

	/// <summary>
	/// TargetPoint is removed from the candidates before retrying, so each failed point is tried
	/// only once per request.
	/// </summary>
	void UpdateAgentTaskPoints()
	{
		if (points == null || points.Count == 0)
		{
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i(noPointsRemain, Entity.name);
			OnInvalidDestination();
		}
		else
		{
			points.Remove(TargetPoint);
			if (points.Count > 0)
			{
				SetTargetPoints(points, onReachedTask);
			}
			else
			{
				if (B.worldGeneration.Editor.logCharacterAgent)
					LogModule<Global>.i(noPointsRemain, Entity.name);
				OnInvalidDestination();
			}
		}
	}



	/* Set target when hero should interact with task */
	public void SetTargetPoints(List<InteractionPoint> listPoints, TaskInstance onReachedTask)
	{
		// The points are stored now, but path building waits for CanMove in the callback; a second
		// call before then only replaces the callback.
		points = listPoints;
		waitToStartMoveCoroutine = waitToStartMoveCoroutine ?? StartCoroutine(WaitUntilCanMove());
		onCanMoveCallback = () =>
		{
			this.onReachedTask = onReachedTask;
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i("Hero {0} tries to choose interaction point for {1}.", Entity.name, onReachedTask.task.name);
			SetNewDestinationPoint(listPoints);
		};
	}

	/* Set target point when hero should go somewhere */
	public void SetTargetPoint(Vector3 point)
	{
		// When a roof tile is under the cursor, its hit point projected to y = 0 becomes the
		// target, and the roof point is kept for the marker.
		var roofAbove = InputController.HitsUnderMouse
			.Find(obj => obj.collider.gameObject.GetComponent<RoofTile>());
		if (roofAbove.collider != null)
		{
			RoofClicked = roofAbove.collider.gameObject.GetComponent<RoofTile>();
			roofClickedPos = roofAbove.point;
			point = roofAbove.point;
			point.y = 0;
		}
		else
		{
			RoofClicked = null;
		}

		// Pushes the target off a wall edge that covers the click; the shift is zero when no wall
		// is involved.
		var wallShift = GetWallShift(point, RoofClicked != null);
		point += wallShift;
		if (B.worldGeneration.Editor.logCharacterAgent)
			LogModule<Global>.i("Hero {0} clicked to target point to: {1}, {2}roof is above, {3}wall edge is above.",
				Entity.name, point, RoofClicked == null ? "no " : string.Empty, wallShift == Vector3.zero ? "no " : string.Empty);
		
		waitToStartMoveCoroutine = waitToStartMoveCoroutine ?? StartCoroutine(WaitUntilCanMove());
		avoidResetTarget = false;
		// A busy, idle-handed hero gets the path and marker right away. avoidResetTarget then
		// stops the deferred callback from playing the click again or resetting the marker.
		if (TakeFlashlight)
		{
			bool pathPrepared = PreparePaths(ShiftTargetFromAgents(point));
			if (pathPrepared)
			{
				SetTarget();
				SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.moveToTargetClick);
			}
			else
			{
				OnInvalidDestination(point: point);
			}
			avoidResetTarget = true;
		}
		
		// The deferred callback clears all task state, so the hero walks as a plain move rather
		// than toward a task.
		onCanMoveCallback = () =>
		{
			Entity.PotentialTask = null;
			onReachedTask = null;
			points = null;
			TargetPoint = null;
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i("Hero {0} tries to set new destination point to {1}.", Entity.name, point);
			SetNewDestinationPoint(point);
		};
	}

	/// <summary>
	/// For each wall tile hit under the cursor: a hit below the collider centre nudges the point
	/// toward the centre by Epsilon and tests the bounds. A higher hit counts only when a roof is
	/// above and the hit lies on the top face. Each covering wall adds 2·size.x along its flattened
	/// −right; with size.x 0.2 that is a 0.4 shift, and shifts from several walls add up.
	/// </summary>
	Vector3 GetWallShift(Vector3 point, bool roofIsAbove)
	{
		var wallColliders = InputController.HitsUnderMouse
			.Where(obj => obj.collider.gameObject.GetComponent<WallTile>());
		var shift = Vector3.zero;
		foreach (var ray in wallColliders)
		{
			bool closed = false;
			var col = (BoxCollider)ray.collider;
			var delta = ray.point.y - (col.transform.position.y + col.center.y);
			if (delta < 0)
			{
				var dist = col.center + col.transform.position - point;
				point += dist.normalized * Mathf.Epsilon;
				closed = col.bounds.Contains(point);
			}
			else
			{
				closed = roofIsAbove && Mathf.Approximately(delta, col.size.y * 0.5f);
			}
			if (closed)
			{
				var right = -ray.transform.right;
				right.y = 0;
				shift += right.normalized * 2 * col.size.x;
			}
		}
		return shift;
	}

	/// <summary>
	/// Fired by the clicked roof's room on arrival; the marker drops from the roof point to the
	/// real floor destination, and clearing RoofClicked unsubscribes.
	/// </summary>
	void SetTargetPointOnFloor()
	{
		Target.transform.position = Destination;
		RoofClicked = null;
	}

	public void RemoveSelection()
	{
		Target.SetActive(false);
		highlight.CharacterSelected(false);
	}

	public void SelectCharacter()
	{
		// The marker shows only for plain moves that still have a path.
		if (Agent.hasPath && !goesToTask)
			Target.SetActive(true);
		highlight.CharacterSelected(true);
	}

	#region Agent destination

	/// <summary>
	/// Called before every new destination: clears the room-entry flag and interaction animation
	/// and makes sure the agent is on.
	/// </summary>
	void ResetAnimBeforeMoving()
	{
		NewRoomReached = false;
		TaskAnimationType = CharacterInteractionAnimationsType.none;
		Agent.enabled = true;
	}

	/// <summary>
	/// The point is always moved off other heroes' destinations first, and targetRoom comes from
	/// the shifted point. pathsPrepared true skips building because the caller has already filled
	/// the paths. On failure, sound plays only when avoidResetTarget is false.
	/// </summary>
	void SetNewDestinationPoint(Vector3 point, bool pathsPrepared = false)
	{
		ResetAnimBeforeMoving();

		point = ShiftTargetFromAgents(point);

		targetRoom = R.game.world.GetRoomByPoint(point);

		if (!pathsPrepared)
			pathsPrepared = PreparePaths(point);
		if (pathsPrepared)
		{
			SetAgentNextPath();
			StopAgent = true;
			OnNavigationStarted();
		}
		else
		{
            if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i("Hero {0} has invalid destination because he can't build path there {1}.", Entity.name, point);
			OnInvalidDestination(!avoidResetTarget, point);
		}
	}

	/// <summary>
	/// Moves a point away from props using a box 2·AgentRadius wide and 5.2 tall. Rings grow by
	/// AgentRadius per attempt with samples about AgentRadius apart; samples in a room other than
	/// targetRoom are skipped. With AgentRadius 0.5 the first ring has 7 samples and the second 13.
	/// If nothing is free, the last sampled position is returned and the error is logged when the
	/// counter runs out.
	/// </summary>
	Vector3 ShiftTargetFromProps(Vector3 point)
	{
		var wayPoint = new GameObject("HeroWayPoint");
		wayPoint.transform.position = point;
		var box = wayPoint.AddComponent<BoxCollider>();
		box.size = Vector3.one * 2 * AgentRadius;
		var newSize = box.size;
		newSize.y = almostRoofHeightTwice;
		box.size = newSize;
		box.isTrigger = true;
		var heroesColliders = R.game.world.squad.Characters
			.SelectMany(h => h.Instance.GetComponentsInChildren<Collider>(true));
		Func<bool> intersects = () =>
		{
			var colliders = Physics.OverlapBox(wayPoint.transform.position + box.center, box.size / 2);
			return colliders
				.Except(heroesColliders)
				.Any(col => !col.isTrigger);
		};
		float radius = 0;
		int attempts = B.ABC.IndoorConfig.AttempsCount;
		var arcLen = AgentRadius;
		bool intersection = intersects();
		while (attempts-- > 0 && intersection)
		{
			radius += AgentRadius;
			var step = arcLen / radius;
			for (float radians = 0; radians < 2 * Mathf.PI; radians += step)
			{
				var offset = new Vector3(Mathf.Cos(radians), 0, Mathf.Sin(radians));
				var position = ShiftTargetFromAgents(point + offset * radius);
				var room = R.game.world.GetRoomByPoint(position);
				if (room != targetRoom)
					continue;
				wayPoint.transform.position = position;
				intersection = intersects();
				if (!intersection)
					break;
			}
		}
		if (attempts < 0 && B.worldGeneration.Editor.logCharacterAgent)
			LogModule<Global>.e("Hero {0} can't shift waypoint from props!", Entity.name);
		point = wayPoint.transform.position;
		Destroy(wayPoint);
		return point;
	}

	/// <summary>
	/// Recursive: finds the squad character, not yet in entities, whose destination is nearest to
	/// point. If that is within AgentRadius (squared compare), the point moves 2·AgentRadius +
	/// Epsilon short of that destination on the line from this hero's own Destination, and that
	/// character is excluded next time. Each round excludes one more, and once all are excluded the
	/// distance is float.MaxValue, so recursion ends. Example: radius 0.5, own Destination (0,0,0),
	/// other (3,0,0), point (3.2,0,0): 0.04 &lt; 0.25, so the point becomes about (2,0,0).
	/// </summary>
	Vector3 ShiftTargetFromAgents(Vector3 point, List<CharacterEntity> entities = null)
	{
		entities = entities ?? new List<CharacterEntity> { Entity };
		Func<CharacterEntity, float> getDist = (entity) =>
		{
			return entities.Contains(entity)? float.MaxValue : (entity.Instance.Destination - point).sqrMagnitude;
		};
		var closedHero = R.game.world.squad.Characters.FindMin(getDist);

		if (getDist(closedHero) >= AgentRadius * AgentRadius)
		{
			return point;
		}

		var next = ShiftPoint(Destination, closedHero.Instance.Destination, AgentRadius);
		entities.Add(closedHero);

		return ShiftTargetFromAgents(next, entities);
	}

	Vector3 ShiftPoint(Vector3 from, Vector3 to, float radius)
	{
		return to - (to - from).normalized * (2 * radius + Mathf.Epsilon);
	}

	/// <summary>
	/// Tries points in list order; the first one a path can be built to becomes TargetPoint, and
	/// the points before it are removed so TargetPoint leads the list. When none works, the nearest
	/// point lying on the nav mesh becomes TargetPoint and its position is passed on, so
	/// OnInvalidDestination can still try the door fallback.
	/// </summary>
	void SetNewDestinationPoint(List<InteractionPoint> points)
	{
		ResetAnimBeforeMoving();

		bool pathPrepared = false;
		int i = 0;
		for (; i < points.Count; i++)
		{
			var point = points[i];
			var pos = point.transform.position;
			targetRoom = R.game.world.GetRoomByPoint(pos);

			pathPrepared = PreparePaths(pos);
			if (pathPrepared)
			{
				TargetPoint = point;
				if (B.worldGeneration.Editor.logCharacterAgent)
				{
					var realDestPos = TargetPoint.transform.position;
					realDestPos.y = LastPathDestinationPos.y;
					if (LastPathDestinationPos != realDestPos)
						LogModule<Global>.w("Destination({0}) not matched with interaction point position({1}). Distance is {2}.",
							LastPathDestinationPos, realDestPos, (LastPathDestinationPos - realDestPos).magnitude);
				}
				break;
			}
		}
		if (pathPrepared)
		{
			SetNewDestinationPoint(TargetPoint.transform.position, true);
			points.RemoveRange(0, i);
		}
		else
		{
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i(noPointsRemain, Entity.name);
			InteractionPoint closedPoint = null;

			var pointsOnNavMesh = points.Where(p => p.transform.position.IsOnNavMesh());
			if (pointsOnNavMesh.Any())
			{
				closedPoint = pointsOnNavMesh.FindMin(p => (transform.position - p.transform.position).sqrMagnitude);
				TargetPoint = closedPoint;
			}
			OnInvalidDestination(point: closedPoint == null ? (Vector3?)null : closedPoint.transform.position);
		}
		if (B.worldGeneration.Editor.logCharacterAgent)
			LogModule<Global>.i("Hero {0} choosed {1}.", Entity.name, pathPrepared ? TargetPoint.name : null);
	}

	protected override bool SetPathFallback()
	{
		// The base class's fallback runs the same repair, without the failure sound.
		return OnInvalidDestination(false);
	}

	/// <summary>
	/// Release all information about task destination is finished.
	/// </summary>
	bool OnInvalidDestination(bool withSound = true, Vector3? point = null)
	{
		if (TargetPoint != null && onReachedTask != null)
			LogModule<Global>.w("Interaction point {0} of task {1} is unreachable!", TargetPoint.name, onReachedTask.task.name);
		// The route just attempted is kept in lastPath, either the first queued segment or the
		// agent's own path.
		lastPath = paths.Any() ? paths.Peek() : Agent.path;

		// Snapshot of the task state, which is cleared now and restored only if the door fallback
		// finds a route.
		var temp = new { goesToTask, potentialTask = Entity.PotentialTask, onReachedTask, targetPoint = TargetPoint };
		goesToTask = false;
		Entity.PotentialTask = null;
		onReachedTask = null;
		TargetPoint = null;

		// On entering a new room, every hero aimed at an available target room is re-shifted off
		// props and re-pathed. When the room is unavailable, the hero re-paths to its last path
		// destination instead.
		if (NewRoomReached)
		{
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.w("Hero enters into a new room and tries to rebuild path for all heroes who goes into the same room.");
			if (targetRoom != null && targetRoom.IsAvailable)
				ShiftAllTargetsFromProps();
			else
				SetNewDestinationPoint(lastPathDestinationPos);
			avoidResetTarget = true;
			return true;
		}

		// HighlightDoor fills doorEntities with the open doors along the route and returns true
		// when a locked door blocks it, which rules out the fallback.
		List<DoorEntity> doorEntities = new List<DoorEntity>();
		if (HighlightDoor(ref doorEntities))
		{
			GlobalTextTooltip.Show(LC.T("CantGoThereBecauseDoor_description"));
		}
		else
		{
			if (point.HasValue && PathFallback(doorEntities, point))
			{
				goesToTask = temp.goesToTask;
				Entity.PotentialTask = temp.potentialTask;
				onReachedTask = temp.onReachedTask;
				TargetPoint = temp.targetPoint;
				SetNewDestinationPoint(point.Value, true);
				avoidResetTarget = true;
				return true;
			}
			else
				GlobalTextTooltip.Show(LC.T("CantGoThere_description"));
		}

		if (withSound)
			SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.cantMoveToTargetClick);

		// if can't repair - drop target
		Agent.ResetPath();
		Target.SetActive(false);
		targetRoom = null;
		paths.Clear();
		return false;
	}

	/// <summary>
	/// Runs only with the tryPathsFallback editor setting and a valid, on-mesh point. Path segments
	/// are built door to door and appended to paths, and after the last door the end becomes the
	/// point itself; a failed segment stops the chain at that door. TryPartialPath then bridges the
	/// remaining gap, and the final PreparePaths call on the point decides the result.
	/// </summary>
	bool PathFallback(List<DoorEntity> doorEntities, Vector3? maybePoint)
	{
		bool withFallback = B.worldGeneration.Editor.tryPathsFallback
			&& maybePoint.HasValue
			&& maybePoint.Value.IsOnNavMesh()
			&& IsValidDestination(maybePoint.Value);
		if (!withFallback)
			return false;
		var point = maybePoint.Value;

		var jumpPaths = new Queue<NavMeshPath>();

		var start = transform.position;
		var end = point;
		Debug.DrawLine(point, point + Vector3.up * 5, Color.green, 5f);
		for (int i = 0; i < doorEntities.Count; i++)
		{
			var door = doorEntities[i];
			end = door.Instance.transform.position;
			bool prepared = PreparePaths(start, end, jumpPaths, maxAttemptsCount);
			Debug.DrawLine(start, end, prepared ? Color.green : Color.yellow, 5f);
			if (prepared)
			{
				start = end;
				jumpPaths.ForEach(paths.Enqueue);
				jumpPaths.Clear();
				if (i + 1 == doorEntities.Count)
					end = point;
			}
			else
				break;
		}
		
		if (TryPartialPath(start, end, out var jump))
		{
			bool jumpPrepared = PreparePaths(jump, point, paths, maxAttemptsCount);
			jumpPrepared = PreparePaths(point, jumpPrepared);
			if (jumpPrepared)
				return true;
		}

		LogModule<Global>.e("Something goes wrong and path jumping failed! Hero {0} can't build path to {1} in room {2}, although all doors open!",
			Entity.name, point, targetRoom?.Shape.tag.name);
		return false;
	}
	/// <summary>
	/// Builds a path from end back toward begin; for an unreachable start, Unity's partial path
	/// ends at the nearest reachable corner, taken as jump. It then paths from begin to jump, and
	/// when that path's last corner lands within navMeshSnotJumpLength of jump the two pieces count
	/// as joinable and the begin→jump path is queued.
	/// </summary>
	bool TryPartialPath(Vector3 begin, Vector3 end, out Vector3 jump)
	{
		var beforeCorners = new NavMeshPath();
		NavMesh.CalculatePath(end, begin, NavMesh.AllAreas, beforeCorners);
		var beforeCornersPath = beforeCorners.corners;
		jump = beforeCornersPath.Last();
		var afterCorners = new NavMeshPath();
		NavMesh.CalculatePath(begin, jump, NavMesh.AllAreas, afterCorners);
		var afterCornersPath = afterCorners.corners;
		var jumpAfter = afterCornersPath.Last();
		if ((jumpAfter - jump).sqrMagnitude <= navMeshSnotJumpLength * navMeshSnotJumpLength)
		{
			paths.Enqueue(afterCorners);
			DrawPaths(paths, 5f);
			return true;
		}
		else
		{
			DrawPath(beforeCorners, Color.cyan, 5f);
			DrawPath(afterCorners, Color.magenta, 5f);
		}
		return false;
	}

	bool TryRaycast(ref Vector3 begin, ref Vector3 end)
	{
		NavMeshHit hitBefore;
		NavMeshHit hitAfter;
		bool hitBeforeCompleted = NavMesh.Raycast(end, begin, out hitBefore, NavMesh.AllAreas);
		bool hitAfterCompleted = NavMesh.Raycast(begin, end, out hitAfter, NavMesh.AllAreas);
		if (hitBeforeCompleted && hitAfterCompleted)
		{
			Debug.DrawLine(end, hitBefore.position, Color.cyan, 5f);
			Debug.DrawLine(begin, hitAfter.position, Color.magenta, 5f);
			begin = hitAfter.position;
			end = hitBefore.position;
			return true;
		}
		return false;
	}

	/// <summary>
	/// This hero is included as well, since it has the same targetRoom as itself.
	/// </summary>
	void ShiftAllTargetsFromProps()
	{
		foreach (var entity in R.game.world.squad.Heroes)
		{
			var hero = (Hero)entity.Instance;
			var oldDest = hero.lastPathDestinationPos;
			if (hero.targetRoom == targetRoom)
			{
				var point = hero.ShiftTargetFromProps(oldDest);
				hero.SetNewDestinationPoint(point, false);
			}
		}
	}

	/// <summary>
	/// A door found by GetBlockerDoor is highlighted and ends the search. Otherwise, for a move
	/// between buildings or outdoors, the first unlocked outside door of the target building (or of
	/// the current one when leaving) is chosen, and if all are locked the first is highlighted.
	/// Inside doors between consecutive rooms of the route are then collected, and the first locked
	/// one is highlighted instead.
	/// </summary>
	bool HighlightDoor(ref List<DoorEntity> doorEntities)
	{
		DoorEntity door;
		TaskLocator dotClickLocator;
		GetBlockerDoor(out door, out dotClickLocator);
		if (door != null)
		{
			HighlightDoor(door, dotClickLocator);
			return true;
		}

		var currentRoom = Entity.CurrentRoom;
		var targetRoom = this.targetRoom;
		if (targetRoom == currentRoom)
			return false;
		BuildingEntity building;
		if (currentRoom == null || targetRoom == null || currentRoom.Building != targetRoom.Building)
		{
			building = targetRoom?.Building ?? currentRoom.Building;
			var outsideDoors = building.OutsideDoors.Select(d => (Door)d.Instance);
			var unlockedDoor = outsideDoors.FirstOrDefault(d => !d.IsLocked);
			if (unlockedDoor == null)
			{
				HighlightDoor(outsideDoors.First().Entity, null);
				return true;
			}

			// The room that has the chosen door becomes the route's start when entering, or its
			// target when leaving; a leaving door is appended after the inside doors at the end.
			var roomEntity = building.Shape.rooms.Single(
					r => unlockedDoor.Entity.Shape.roomA == r || unlockedDoor.Entity.Shape.roomB == r
				).entity;
			if (targetRoom == null)
			{
				targetRoom = roomEntity;
				door = unlockedDoor.Entity;
			}
			else
			{
				currentRoom = roomEntity;
				doorEntities.Add(unlockedDoor.Entity);
			}
		}
		
		var temp = new Stack<RoomEntity>();
		var route = SearchRoute(currentRoom, targetRoom, ref temp);
		if (route == null)
		{
			doorEntities.Clear();
			return false;
		}
		for (int i = 1; i < route.Count; i++)
		{
			var prev = route[i - 1];
			var next = route[i];
			building = prev.Building;
			var shape = building.Shape.InsideDoorShapes.Single(d => d.IsSame(prev.Shape, next.Shape));
			var entity = building.AllDoors.Single(d => d.Shape == shape);
			var instance = (Door)entity.Instance;
			if (instance.IsLocked)
			{
				HighlightDoor(instance.Entity);
				return true;
			}
			else
			{
				doorEntities.Add(entity);
			}
		}

		if (door != null)
			doorEntities.Add(door);
		return false;
	}

	/// <summary>
	/// Depth-first search over room doors. temp holds the rooms on the current branch and is popped
	/// on backtrack, and rooms already on it are skipped so cycles end. Example: A–B–C searched
	/// from A to C pushes A, then B, then C, and returns [A, B, C]. Outside doors have no second
	/// room and are skipped; the first route found is returned, not necessarily the shortest.
	/// </summary>
	List<RoomEntity> SearchRoute(RoomEntity room, RoomEntity target, ref Stack<RoomEntity> temp)
	{
		foreach (var d in room.Building.GetDoorsForRoom(room))
		{
			var nextShape = d.Shape.roomA != room.Shape ? d.Shape.roomA : d.Shape.roomB;
			if (nextShape == null)
				continue;
			var next = nextShape.entity;
			if (temp.Contains(next))
				continue;

			temp.Push(room);
			if (next == target)
			{
				temp.Push(next);
				return temp.Reverse().ToList();
			}
			var route = SearchRoute(next, target, ref temp);
			if (route != null)
				return route;
			temp.Pop();
		}
		return null;
	}

	/// <summary>
	/// Only one door hint runs at a time; requests while one is showing are ignored.
	/// </summary>
	void HighlightDoor(DoorEntity door, TaskLocator taskLocator = null)
	{
		highlightedRoutine = highlightedRoutine ?? 
			StartCoroutine(HighlightDoorRoutine(door, taskLocator));
	}
	/// <summary>
	/// Lights the door's locator and forces it visible for HintTime, then undoes both; an
	/// unavailable door is skipped but still frees the slot.
	/// </summary>
	IEnumerator HighlightDoorRoutine(DoorEntity door, TaskLocator taskLocator)
	{
		if (door.Instance.IsAvailable)
		{
			taskLocator = taskLocator ?? door.Instance.Locator;
			highligtedDoor = door;
			taskLocator.AddLights();
			taskLocator.ShouldShowAnyway = true;
			yield return new WaitForSeconds(B.worldGeneration.Door.HintTime);
			taskLocator.ShouldShowAnyway = false;
			taskLocator.RemoveLights();
			highligtedDoor = null;
		}
		highlightedRoutine = null;
	}

	/// <summary>
	/// Undoes a door hint left showing when the component is disabled.
	/// </summary>
	void OnDisable()
    {
		if(highligtedDoor != null)
        {
			highligtedDoor.Instance.Locator.ShouldShowAnyway = false;
			highligtedDoor.Instance.Locator.RemoveLights();
			highligtedDoor = null;
        }
    }


	/// <summary>
	/// With a pending task, the holder's locator must accept this hero: success starts the task and
	/// logs it to the game panel, and refusal stops it with a tooltip. Task animations are prepared
	/// only for a started, unfinished task with a point, and queued paths and the marker are always
	/// cleared.
	/// </summary>
	void OnReachedInteractionPoint()
	{
		if (onReachedTask != null)
		{
			if (Entity.PotentialTask != null)
			{
				var success = onReachedTask.TaskHolder.Locator.SetCurrentHero(onReachedTask, this);
				if (success)
				{
					if (B.worldGeneration.Editor.logCharacterAgent)
						LogModule<Global>.i("Hero {0} starts task {1} at {2}.",
							Entity.name, Entity.PotentialTask.task.name, !onReachedTask.task.AtDistance ? TargetPoint.name : ("distance"));

					Entity.HandleAction(new StartTaskAction(onReachedTask));
					GamePanelLog.Print(new GameLogMessage(LC.T("log_startTask",
						Entity.Description.Caption, onReachedTask.task.Caption), null), false);
				}
				else
				{
					Entity.HandleAction(new StopTaskAction());
					GlobalTextTooltip.Show(LC.T("task_is_blocked"));
				}

			}
			else
				LogModule<Global>.e("{0} hasn't potential task! But onReachedTask {1} exists!", Entity.Description.name, onReachedTask.task.name);

			onReachedTask = null;
		}
		
		if (TargetPoint != null && Entity.ActiveTask != null && !Entity.ActiveTask.IsCompleted)
		{
			if (B.worldGeneration.Editor.logCharacterAgent)
			{
				var delta = transform.position - TargetPoint.transform.position;
				delta.y = 0;
			}
			PrepareTaskAnimations();
		}
		
		paths.Clear();
		Target.SetActive(false);
	}

	/// <summary>
	/// Task walks hide the marker; plain walks place it through SetTarget.
	/// </summary>
	void OnNavigationStarted()
	{
		if (TargetPoint != null)
		{
			goesToTask = true;
			Target.SetActive(false);
		}
		else
		{
			goesToTask = false;
			SetTarget();
		}
	}

	/// <summary>
	/// The marker first sits on the roof hit point when a roof was clicked, until
	/// SetTargetPointOnFloor moves it down. It is shown only for the selected hero outside zone
	/// transitions, and left as is when avoidResetTarget is set.
	/// </summary>
	void SetTarget()
	{
		Target.transform.position = Destination;
		if (RoofClicked != null)
			Target.transform.position = roofClickedPos;
		if (!avoidResetTarget)
		{
			Target.SetActive(false);
			if (!SceneObj<GamePanel>.SceneInstance.NextZoneTransition)
				Target.SetActive(IsThisSelected);
		}
	}
	#endregion

	#endregion

	/// <summary>
	/// Only the selected hero reacts, and only if its task can be cancelled. Entering manual
	/// control also drops all destination and task state, while leaving it only resets the path.
	/// </summary>
	void SwitchManualControl(bool isManual)
	{
		if (!IsThisSelected)
			return;
		if (!Entity.CancelTask(false))
			return;
		Agent.ResetPath();
		if (isManual)
		{
			Target.SetActive(false);
			goesToTask = false;
			Entity.PotentialTask = null;
			onReachedTask = null;
			TargetPoint = null;
			TaskAnimationType = CharacterInteractionAnimationsType.none;
		}
	}

	/// <summary>
	/// The stored callback is skipped for a fallen hero; clearing the field lets the next request
	/// start a fresh wait.
	/// </summary>
	IEnumerator WaitUntilCanMove()
	{
		yield return new WaitUntil(() => CanMove);
		if (!IsFallen)
			onCanMoveCallback();
		waitToStartMoveCoroutine = null;
	}

	/// <summary>
	/// isOn describes the room light and the flashlight follows the opposite state. Locator lights
	/// and the stored flag are updated even for a fallen hero, but the flashlight is switched only
	/// while standing, restarting any pending switch.
	/// </summary>
	public override void NotifyToSwitchOnOffFlashlight(RoomEntity room, bool isOn)
	{
		if (Entity.CurrentRoom == room && Entity.IsFhashlightOn != isOn)
		{
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i("Hero {0} turns out in {1}. Flashlight is currently {2}.",
					Entity.name, room == null ? "street" : isOn ? "light room" : "dark room", Entity.IsFhashlightOn ? "off" : "on");
			if (isOn)
				Locator.AddLights();
			else
				Locator.RemoveLights();
			Entity.IsFhashlightOn = isOn;
			if (IsFallen)
				return;
			if (switchFlashlightCoroutine != null)
				StopCoroutine(switchFlashlightCoroutine);
			switchFlashlightCoroutine = StartCoroutine(SwitchFlashlight(isOn));
		}
	}
	/// <summary>
	/// Lighting the flashlight inside a room waits WaitToSwitchOnFlashlightTime first. The regime
	/// changes at once, while the on/off switch waits until the hero is no longer Busy.
	/// </summary>
	IEnumerator SwitchFlashlight(bool isOn)
	{
		if (!isOn && Entity.CurrentRoom != null)
			yield return new WaitForSeconds(B.gameSettings.visual.Light.WaitToSwitchOnFlashlightTime);
		var flashlight = Ammo.AccessoryObj as CursorFlashlight;
		if (flashlight != null)
		{
			flashlight.SwitchRegime(!isOn);
		}
		yield return new WaitWhile(() => CurrentState == CharacterState.StateType.Busy);
		if (flashlight != null)
		{
			flashlight.SwitchOnOff(!isOn);
		}
		switchFlashlightCoroutine = null;
	}

	#region Flashlight
	/// <summary>
	/// Angle on the XZ plane of the line from the hero to the cursor, negated to match the sign of
	/// Angle.
	/// </summary>
	float AngleToHorizontal
	{
		get
		{
			var pos = InputController.MouseWorldPosByObjects;
			var pos2D = new Vector2(transform.position.x, transform.position.z);
			var mousePos2D = new Vector2(pos.x, pos.z);
			return -MathfExt.AngleLineToHorizontal(pos2D, mousePos2D);
		}
	}
	public float DeltaModelAngleToCursor
	{ 
		// Model yaw minus 90, compared against the same cursor angle.
		get { return Mathf.DeltaAngle(AngleToHorizontal, Model.transform.eulerAngles.y - 90); }
	}
	public float DeltaAngleToCursor
	{
		get { return Mathf.DeltaAngle(AngleToHorizontal, Angle); }
	}

	#endregion

	#region Animations

	/// <summary>
	/// The first frame with an active task snaps to the forward gait, and busy heroes stop there.
	/// When the cursor is not followed, a rotated model blends back to forward and an aligned one
	/// with a non-forward gait snaps. Standing heroes fold the model rotation into the root and
	/// play the turn animation when 180 − |delta| exceeds 90; a delta of 60 gives 120, so a right
	/// turn (side 1) starts. Moving heroes pick the gait from delta.
	/// </summary>
	void LateUpdate()
	{
		if (!hasActiveTaskOnLastFrame && Entity.ActiveTask != null)
			BlendGait(180, true);
		hasActiveTaskOnLastFrame = Entity.ActiveTask != null;
		
		if (IsBusy)
		{
			AssertGait();
			return;
		}
		bool wasSync = Model.transform.localRotation == Quaternion.identity;

		if (!ShouldFollowMouse)
		{
			bool wasForward = Animator.GetFloat("dirY") == 0 && Animator.GetFloat("dirX") == 1;
			if (!wasSync)
				BlendGait(180);
			else if (!wasForward)
				BlendGait(180, true);
			AssertGait();
			return;
		}

		float delta = DeltaAngleToCursor;
		if (!Goes)
		{
			if (gaitCoroutine != null)
			{
				StopCoroutine(gaitCoroutine);
				gaitCoroutine = null;
			}
			if (turnCoroutine == null && !wasSync)
			{
				SyncRotation();
				delta = DeltaAngleToCursor;
			}
			if (180 - Mathf.Abs(delta) > 90 && turnCoroutine == null)
				SwitchOnAnimation(delta > 0 ? 1 : -1);
		}
		else
		{
			SwitchOffAnimation();
			BlendGait(delta, !goesOnLastFrame);
		}
		AssertGait();
		goesOnLastFrame = Goes;
	}

	/// <summary>
	/// A delta of 180 means forward: |180 − delta|, folded and clamped by ClampAngle, up to
	/// forwardAngle gives forward, up to sideAngle gives sideways with the sign of delta and a 90°
	/// model yaw, and anything more gives backward with a 180° yaw. Example with forwardAngle 45
	/// and sideAngle 135: delta −100 gives 280, folded to 80, so dirY = −1 and the yaw is −90.
	/// startMoving writes the result at once; otherwise a smooth blend starts only when none is
	/// running and the rotation differs.
	/// </summary>
	protected void BlendGait(float delta, bool startMoving = false)
	{
		float sign = Mathf.Sign(delta);
		delta = 180.0f - delta;
		float absDelta = ClampAngle(Mathf.Abs(delta), 0.0f, 180);
		float dirX = 0f;
		float dirY = 0f;
		Quaternion targetRotation = Quaternion.identity;
		if (absDelta <= forwardAngle)
		{
			dirX = 1f;
			dirY = 0f;
		}
		else if (absDelta > forwardAngle && absDelta <= sideAngle)
		{
			dirX = 0f;
			dirY = 1f * sign;
			targetRotation = Quaternion.Euler(Vector3.up * 90 * sign);
		}
		else
		{
			dirX = -1f;
			dirY = 0f;
			targetRotation = Quaternion.Euler(Vector3.up * 180);
		}

		if (startMoving)
		{
			Animator.SetFloat("dirX", dirX);
			Animator.SetFloat("dirY", dirY);
			Model.transform.localRotation = targetRotation;
			if (B.worldGeneration.Editor.logCharacterAgent)
				LogModule<Global>.i("Hero {0} starts moving with gait x:{1} y:{2}. AbsDelta is {3}.", Entity.name, dirX, dirY, absDelta);
		}
		if (gaitCoroutine == null && targetRotation != Model.transform.localRotation)
			gaitCoroutine = StartCoroutine(SmoothBlendGait(dirX, dirY, targetRotation));
	}

	void AssertGait()
	{
		if (!B.worldGeneration.Editor.logCharacterAgent
			|| gaitCoroutine != null
			|| !Goes
			|| R.game.scheduler.IsStopped())
		{
			return;
		}
		float dirX = Animator.GetFloat("dirX");
		float dirY = Animator.GetFloat("dirY");
		if (!ShouldFollowMouse)
			return;

		float dirXAbs = Mathf.Abs(dirX);
		float dirYAbs = Mathf.Abs(dirY);



		var dest = InputController.MouseWorldPosByObjects - transform.position;
		dest.y = 0;
		var trans = transform.forward;
		trans.y = 0;

		float cos = Vector3.Dot(trans.normalized, dest.normalized);
		float angle = Mathf.Acos(cos) * Mathf.Rad2Deg;
		if (Mathf.Approximately(dirX, 1f) && Mathf.Approximately(dirY, 0f))
		{
			// forward
		}
		else if (Mathf.Approximately(dirX, 0f) && Mathf.Approximately(Mathf.Abs(dirY), 1f))
		{
			// side
		}
		else if (Mathf.Approximately(dirX, -1f) && Mathf.Approximately(dirY, 0f))
		{
			// back
		}
	}

	/// <summary>
	/// Lerps dirX, dirY and the model's local rotation from their current values over
	/// blendGaitTime. The loop runs one extra pass with ratio at or above 1, so the clamped Lerp
	/// writes the exact target, and it returns at once when the animator is already at the target
	/// floats.
	/// </summary>
	IEnumerator SmoothBlendGait(float toX, float toY, Quaternion toRotation)
	{
		float blendTime = 0f;
		Quaternion startRotation = Model.transform.localRotation;
		float x = Animator.GetFloat("dirX");
		float y = Animator.GetFloat("dirY");
		bool loop = true;
		if (Mathf.Approximately(x, toX) && Mathf.Approximately(y, toY))
		{
			gaitCoroutine = null;
			yield break;
		}
		if (B.worldGeneration.Editor.logCharacterAgent)
			LogModule<Global>.i("Hero {0} switch his gait from x:{1} y:{2} to x:{3} y:{4}.", Entity.name, x, y, toX, toY);
		while (loop)
		{
			var ratio = blendTime / blendGaitTime;
			loop = ratio < 1;
			Animator.SetFloat("dirX", Mathf.Lerp(x, toX, ratio));
			Animator.SetFloat("dirY", Mathf.Lerp(y, toY, ratio));
			Model.transform.localRotation = Quaternion.Lerp(startRotation, toRotation, ratio);

			blendTime += Time.deltaTime;

			yield return null;
		}
		x = Animator.GetFloat("dirX");
		y = Animator.GetFloat("dirY");
		gaitCoroutine = null;
	}
	/// <summary>
	/// Folds angles above 180 to 360 − angle, clamps, then wraps negatives by adding 360; 280
	/// becomes 80, and a clamp to 0..180 leaves 80.
	/// </summary>
	float ClampAngle(float angle, float from, float to)
	{
		if (angle > 180)
		{
			angle = 360 - angle;
		}
		angle = Mathf.Clamp(angle, from, to);
		if (angle < 0)
		{
			angle = 360 + angle;
		}
		return angle;
	}

	#region Turn

	/// <summary>
	/// Name of the animator integer holding the turn side: 1, −1, or 0 for off.
	/// </summary>
	const string turnRightInt = "turnRight";

	void SwitchOffAnimation()
	{
		Animator.SetLayerWeight(turnLayer, 0);
		Animator.SetInteger(turnRightInt, 0);
		if (turnCoroutine != null)
		{
			StopCoroutine(turnCoroutine);
			turnCoroutine = null;
		}
	}

	void SwitchOnAnimation(int side)
	{
		Animator.SetLayerWeight(turnLayer, 1f);
		Animator.SetInteger(turnRightInt, side);
		// Started only when no turn is running, as LateUpdate checks.
		turnCoroutine = StartCoroutine(AnimationCoroutine());
	}

	/// <summary>
	/// First waits until the turn layer leaves its looping state, i.e. the turn clip has begun.
	/// Each frame until the clip's normalizedTime reaches 1, the animated model yaw is moved into
	/// the root, then the layer is switched off.
	/// </summary>
	IEnumerator AnimationCoroutine()
	{
		while (Animator.GetCurrentAnimatorStateInfo(turnLayer).loop)
			yield return null;
		bool loop = true;
		while (loop)
		{
			loop = Animator.GetCurrentAnimatorStateInfo(turnLayer).normalizedTime < 1;
			SyncRotation();
			yield return null;
		}
		SwitchOffAnimation();
	}

	/// <summary>
	/// Composes the model's local rotation into the root and resets the model, so the world facing
	/// stays the same while the root takes over the heading.
	/// </summary>
	protected void SyncRotation()
	{
		transform.rotation *= Model.transform.localRotation;
		Model.transform.localRotation = Quaternion.identity;
	}
	#endregion

	#endregion
}
