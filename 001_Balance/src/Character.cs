/*
 * Runs a squad character's scene object. Init builds the model, animator, ammunition and
 * navigation agent in that order. After that, each frame adjusts agent avoidance, the health
 * warning icon and movement animation, and subclasses hook in through the virtual On* methods.
 * Movement goes through PreparePaths, which chains NavMesh paths into the paths queue, and through
 * UpdatePaths and SetAgentNextPath, which hand those paths to Agent one at a time. Animator state
 * behaviours report state changes through SetCharacterState, which also keeps the entity's task
 * list in step. Carrying, dropping, anabiosis and model swaps run as coroutines; a swap ends in
 * CopyAnimator, which moves parameters and layer weights onto the new Animator.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Implements ITaskLocatorHolder so another Character can hold it through Carried; Holder returns
/// Entity. Entity, Animator, Agent, Ammo and Locator are all null until Init has run, and most
/// members read them without checks.
/// </summary>
public abstract class Character : MonoBehaviour, ITaskLocatorHolder {
  /// <summary>
  /// Seconds that the blue jump line drawn by PreparePaths stays visible.
  /// </summary>
  protected const float debugTime = 5f;

  /// <summary>
  /// The agent's velocity magnitude must exceed this for the "needMove" animator bool to be set in
  /// ControlMoveAnim.
  /// </summary>
  [SerializeField]
  private float moveAnimMinThreshold;
  [SerializeField]
  protected Transform modelHolder;
  [SerializeField]
  protected float blendGaitTime;
  [SerializeField]
  protected float forwardAngle;
  [SerializeField]
  protected float sideAngle;
  /// <summary>
  /// Bounds how many partial paths PreparePaths may chain. It is also the divisor for the step size
  /// TryJump uses.
  /// </summary>
  [SerializeField]
  protected int maxAttemptsCount = 50;
  /// <summary>
  /// Seconds over which AnimFloatCoroutine blends fear and freeze; zero or less applies the target
  /// on the first frame.
  /// </summary>
  [SerializeField]
  private float animSmoothTime = 0.5f;
  /// <summary>
  /// Accumulated health loss that makes UpdateHealthVisual show the damage icon; it is compared
  /// against the absolute value of healthPerSecond.
  /// </summary>
  [SerializeField]
  private float decreaseHealthWarning = 3.0f;
  /// <summary>
  /// Longest step TryJump will try when it has to leave a dead-end path point. It is also the
  /// maximum reported in UpdatePaths' jump log.
  /// </summary>
  [SerializeField]
  protected float navMeshSnotJumpLength = 0.02f;

  [SerializeField]
  private bool drawGizmosDetailsPath;

  /// <summary>
  /// Picks NavMeshAgentModified over NavMeshAgentSynchronized in NavAgentInit.
  /// </summary>
  [SerializeField]
  private bool modifiedAgent;

  /// <summary>
  /// Base avoidance priority while the character has a path; idlePriority is used otherwise.
  /// Priority adds the squad index to either one.
  /// </summary>
  [SerializeField]
  private int walkPriority;
  [SerializeField]
  private int idlePriority;

  private InteractionPoint targetPoint;
  /// <summary>
  /// Last corner of the last path queued by PreparePaths; LastPathDestinationPos only returns it
  /// while paths is non-empty.
  /// </summary>
  protected Vector3 lastPathDestinationPos;
  /// <summary>
  /// Sum of the negative health deltas seen by HealthChanged. Any positive delta resets it, and so
  /// does showing the damage icon.
  /// </summary>
  protected float healthPerSecond;
  protected NavMeshPath lastPath;
  /// <summary>
  /// Path segments still to walk. The head is the next segment for SetAgentNextPath; PreparePaths
  /// fills the queue and StopMoving empties it.
  /// </summary>
  protected Queue<NavMeshPath> paths = new Queue<NavMeshPath>();
  protected DamageIcon damageIcon;
  protected float walkSpeed;
  protected float runSpeed;
  protected float walkAnimSyncRate;
  protected float runAnimSyncRate;
  /// <summary>
  /// needMove from the previous ControlMoveAnim call; a change between frames restarts
  /// SyncCarriedAnimations for a carried character.
  /// </summary>
  private bool needMoveOnLastFrame;
  /// <summary>
  /// Layer indices looked up by name in AnimatorInit and again in CopyAnimator, because the new
  /// controller may order its layers differently.
  /// </summary>
  private int hasFlashlightLayer;
  private int leftHandLayer;
  /// <summary>
  /// Base controller that PrepareTaskAnimations wraps in a fresh AnimatorOverrideController for
  /// each task.
  /// </summary>
  private RuntimeAnimatorController animatorController;
  /// <summary>
  /// Original/override clip pairs of the current override controller; FindClip searches them by
  /// original clip name.
  /// </summary>
  private AnimationClipPair[] clips;
  private Coroutine fearCoroutine;
  private Coroutine freezeCoroutine;
  /// <summary>
  /// Pending WaitForAnimatorInitialized run; setting TaskAnimationType directly cancels it so it
  /// cannot overwrite the newer value later.
  /// </summary>
  private Coroutine waitForAnimInit;
  /// <summary>
  /// Written only through SetCharacterState, so exit and enter actions run on every change.
  /// </summary>
  private CharacterState currentState;
  /// <summary>
  /// Backing field for Carried. CarryRoutine writes it directly to hold the object during the model
  /// swap without running the setter's side effects.
  /// </summary>
  private ITaskLocatorHolder carried;
  [HideInInspector]
  public bool visualAnomalyWarningEnable = false;
  [HideInInspector]
  public float visualAnomalyWarningValue = 0.0f;
  /// <summary>
  /// Backing field for StopAgent.
  /// </summary>
  private bool stopAgent;
  private RoomEntity currentRoom;
  /// <summary>
  /// Animator that was active before the current CopyAnimator run; SwapAnimator switches back to it
  /// when a new swap interrupts the copy.
  /// </summary>
  private Animator reverseAnimator;
  /// <summary>
  /// Non-null while CopyAnimator runs. During that time HealthChanged ignores animator triggers and
  /// CanSelect reports true.
  /// </summary>
  private Coroutine copyAnimatorCoroutine;
  [SerializeField]
  private float criticalHealth;
  [SerializeField]
  private float criticalHealthConsumption;
  [SerializeField]
  private TaskIconTag anabiosisTag;

  /// <summary>
  /// With queued paths, this is the final destination of the whole chain. Without them it is the
  /// agent's own destination.
  /// </summary>
  protected Vector3 LastPathDestinationPos {
    get {
      return
        paths.Any() ? lastPathDestinationPos : Agent.destination;
    }
  }

  /// <summary>
  /// The setter also points Entity.InteractionEntity at the point's Entity, or clears it when given
  /// null.
  /// </summary>
  protected InteractionPoint TargetPoint {
    get {
      return targetPoint;
    }
    set {
      targetPoint = value;
      if (value == null)
        Entity.InteractionEntity = null;
      else
        Entity.InteractionEntity = value.Entity;
    }
  }
  /// <summary>
  /// Agent.Stop or Agent.Resume runs only when the value actually changes, so repeated sets have no
  /// further effect.
  /// </summary>
  protected bool StopAgent {
    get {
      return stopAgent;
    }
    set {
      if (stopAgent == value)
        return;

      stopAgent = value;
      if (stopAgent)
        Agent.Stop();
      else
        Agent.Resume();
    }
  }
  /// <summary>
  /// For example, walkPriority 10 and squad index 2 give priority 12 while walking; idle characters
  /// use idlePriority plus the same index.
  /// </summary>
  protected virtual int Priority {
    get {
      // Small value -- high priority in Unity's NavMeshAgent.
      return (!Goes ? idlePriority : walkPriority) + R.game.world.squad.Characters.IndexOf(Entity);
    }
  }
  /// <summary>
  /// Radius read from the agent right after creation. UpdatePriority sets the radius to zero while
  /// idle and restores this value when moving.
  /// </summary>
  public float AgentRadius { get; private set; }
  /// <summary>
  /// Last value passed to SetVisibleByFade while the object was active; SwapModel passes it back in
  /// to keep the new model's visibility.
  /// </summary>
  public bool IsVisible { get; private set; }
  public AnomalyEffectApplier EffectsApplier { get; protected set; }
  public AnomalyLights ALights { get; private set; }
  public QTEDialogWindow MakingDecision { get; private set; }
  public INavMeshAgent Agent { get; protected set; }
  public Ammunition Ammo { get; private set; }
  public ITaskHolder Holder {
    get { return Entity; }
  }
  public TaskLocator Locator { get; private set; }
  public GameObject Model { get; protected set; }
  public GameObject ModelMesh { get; protected set; }
  public GameObject NewModel { get; protected set; }
  public InteractionPoint[] Points { get; private set; }
  public CharacterEntity Entity { get; private set; }
  public Animator Animator { get; private set; }
  /// <summary>
  /// With queued paths, this is the last corner of the last queued path rather than the agent's
  /// current segment end.
  /// </summary>
  public Vector3 Destination {
    get {
      return paths.Any() ? paths.Last().corners.Last() : Agent.destination;
    }
  }
  public CharacterState.StateType CurrentState {
    get {
      // Returns Idle before a state behaviour has entered, whether or not the animator is active.
      return Animator == null || currentState == null ?
        CharacterState.StateType.Idle :
        currentState.State;
    }
  }
  /// <summary>
  /// Null until a state has been entered.
  /// </summary>
  public Balance.CharStateConfig CurrentConfig {
    get { return currentState != null ? currentState.Config : null; }
  }
  public bool IsThisSelected {
    get { return this == InputController.CurrentCharacter; }
  }
  /// <summary>
  /// Also true while CopyAnimator runs, which can leave currentState null for a few frames.
  /// </summary>
  public bool CanSelect {
    get { return currentState != null && currentState.CanSelect || copyAnimatorCoroutine != null; }
  }
  public bool CanControl {
    get { return currentState != null && currentState.CanControl; }
  }
  public bool CanMove {
    get { return currentState != null && currentState.CanMove; }
  }
  /// <summary>
  /// Dead and anabiosis are detected by behaviour type; carried and disappeared are detected by
  /// StateType.
  /// </summary>
  public bool IsFallen {
    get {
      return currentState is CharacterDeadState ||
        currentState is CharacterAnabiosisState ||
        CurrentState == CharacterState.StateType.Carried ||
        CurrentState == CharacterState.StateType.Disappear;
    }
  }
  public bool IsDead { get { return currentState is CharacterDeadState; } }
  /// <summary>
  /// A carried character counts as being in anabiosis as well.
  /// </summary>
  public bool IsInAnabiosis {
    get {
      return CurrentState == CharacterState.StateType.Anabiosis ||
            CurrentState == CharacterState.StateType.Carried;
    }
  }
  /// <summary>
  /// Requires a CursorFlashlight accessory, a zone other than the alien ship, and either no room or
  /// a room whose light is off.
  /// </summary>
  public bool ShouldTakeFlashlight {
    get {
      return !R.game.world.isCurrentZoneAlienShip &&
        Ammo.AccessoryObj is CursorFlashlight &&
        (Entity.CurrentRoom == null || !Entity.CurrentRoom.IsLightOn);
    }
  }
  /// <summary>
  /// The getter reads the "hasFlashlight" float only after the animator has initialized. The setter
  /// also picks layers: while running, LeftHand gets weight 1 and Flashlight 0; otherwise the
  /// reverse; clearing the flag zeroes both.
  /// </summary>
  public bool HasFlashlight {
    get {
      return Animator.isInitialized && Animator.GetFloat("hasFlashlight") > 0;
    }
    set {
      if (Animator == null)
        return;

      if (value) {
        Animator.SetLayerWeight(leftHandLayer,
                                !IsRunning ? 0.0f : 1.0f);
        Animator.SetLayerWeight(hasFlashlightLayer,
                                !IsRunning ? 1.0f : 0.0f);
      } else {
        Animator.SetLayerWeight(leftHandLayer, 0.0f);
        Animator.SetLayerWeight(hasFlashlightLayer, 0.0f);
      }
      Animator.SetFloat("hasFlashlight", !value ? 0.0f : 1.0f);
    }
  }
  public virtual bool IsSuffering {
    get { return false; }
  }
  /// <summary>
  /// A speedModifier below 1 always means walking. For example, 0.8 walks even when CanRun is true.
  /// </summary>
  public virtual bool IsRunning {
    get {
      return Goes &&
             Entity.speedModifier >= 1.0f &&
             Entity.CanRun;
    }
  }
  /// <summary>
  /// True whenever the agent holds a path, even a partial one.
  /// </summary>
  public virtual bool Goes {
    get { return Agent.hasPath; }
  }
  /// <summary>
  /// True while a task is active, the state forbids movement or control, or the inventory is open.
  /// </summary>
  public bool IsBusy {
    get {
      return Entity.ActiveTask != null ||
             !CanMove ||
             !CanControl ||
             InputController.IsInventoryOpen;
    }
  }
  public float CurrentTaskAngle { get; set; }
  /// <summary>
  /// Angle is the transform's yaw minus 90 degrees. Setting 0 gives yaw 90, and yaw 0 reads as -90;
  /// GetLookAtAngle uses the same offset.
  /// </summary>
  public float Angle {
    get { return transform.eulerAngles.y - 90.0f; }
    set { transform.eulerAngles = Vector3.up * (value + 90.0f); }
  }
  /// <summary>
  /// For example, walk 2, run 4 and modifier 1 while moving and able to run give 4. A modifier of
  /// 0.5 makes IsRunning false and gives 2 × 0.5 = 1.
  /// </summary>
  public virtual float CurrentSpeed {
    get { return (!IsRunning ? walkSpeed : runSpeed) *
                Entity.speedModifier; }
  }
  /// <summary>
  /// Tied to the collider's enabled flag. The setter also toggles ALights; on enabling it refreshes
  /// the locator contour and tilts an anabiotic character's collider flat again.
  /// </summary>
  public bool IsSelectable {
    get {
      return GetComponent<Collider>().enabled;
    }
    set {
      var collider = GetComponent<Collider>();
      if (collider.enabled == value)
        return;

      collider.enabled = value;

      ALights.SetActive(value);
      if (value) {
        Locator.RefreshContour();
        if (IsInAnabiosis)
          SetColliderAngle(90.0f);
      }
    }
  }
  /// <summary>
  /// The animator stores the task animation as an index into TaskAnimationTypes; indexes outside
  /// the array read back as none.
  /// </summary>
  public CharacterInteractionAnimationsType TaskAnimationType {
    get {
      var idx = Animator.GetInteger("taskAnimationEnum");
      var names = B.gameSettings.tagSettings.TaskAnimationTypes;
      return idx >= 0 && idx < names.Length ? new CharacterInteractionAnimationsType { name = names[idx] } : CharacterInteractionAnimationsType.none;
    }
    set {
      Animator.SetInteger(
        "taskAnimationEnum",
        B.gameSettings.tagSettings.TaskAnimationTypes.FindIndex(
          (animation) => { return animation == value.name; }));

      // Cancels a pending WaitForAnimatorInitialized so an older task animation cannot overwrite
      // this value later.
      if (waitForAnimInit != null) {
        StopCoroutine(waitForAnimInit);
        waitForAnimInit = null;
      }
    }
  }

  /// <summary>
  /// The getter reads the animator float. The setter stops any running blend and starts a new one
  /// from the current value, so quick toggles carry on from wherever the last blend stopped.
  /// </summary>
  public virtual bool Fear {
    get {
      return Animator.GetFloat("fear") > 0;
    }
    set {
      if (fearCoroutine != null)
        StopCoroutine(fearCoroutine);
      fearCoroutine =
        StartCoroutine(AnimFloatCoroutine("fear", !value ? 0.0f : 1.0f,
          fearCoroutine));
    }
  }

  /// <summary>
  /// Same blending scheme as Fear, applied to the "freeze" float.
  /// </summary>
  public bool Freeze {
    get {
      return Animator.GetFloat("freeze") > 0;
    }
    set {
      if (freezeCoroutine != null)
        StopCoroutine(freezeCoroutine);
      freezeCoroutine =
        StartCoroutine(AnimFloatCoroutine("freeze", !value ? 0.0f : 1.0f,
          freezeCoroutine));
    }
  }
  /// <summary>
  /// Set by the carrier's Carried setter; null when nobody carries this character.
  /// </summary>
  public Character Carrier { get; private set; }
  public ITaskLocatorHolder Carried {
    get { return carried; }
    // The previous object is released first. A character loses its Carrier link; a prop becomes
    // static again and its NavMeshObstacles are re-enabled. The new object is then attached: a
    // character gets this as Carrier, while a prop is made non-static with its obstacles disabled,
    // so it no longer blocks agents while it moves with the carrier.
    private set {
      if (carried is Character)
        ((Character)carried).Carrier = null;
      else if (carried != null) {
        var mb = (MonoBehaviour)carried;
        mb.gameObject.SetStaticRecursively(true);
        mb.GetComponentsInChildren<NavMeshObstacle>().
          ForEach((o) => { o.enabled = true; });
      }

      carried = value;

      if (carried is Character)
        ((Character)carried).Carrier = this;
      else if (carried != null) {
        var mb = (MonoBehaviour)carried;
        mb.gameObject.SetStaticRecursively(false);
        mb.GetComponentsInChildren<NavMeshObstacle>().
          ForEach((o) => { o.enabled = false; });
      }

      // Runs after carried is updated, so SetCarryAnimations reads the new object.
      SetCarryAnimations(value != null);
    }
  }

  /// <summary>
  /// Returns false with no actions when the state is unchanged and no config is given. A config
  /// with the same state re-initializes it and reruns the exit and enter actions, which
  /// SetCharacterStateConfig relies on for onFly updates.
  /// </summary>
  public bool SetCharacterState(CharacterState state, Balance.CharStateConfig newConfig = null) {
    // Check for null -- Ctor change is null to null state.
    if (currentState == state && newConfig == null)
      return false;

    if (currentState != null)
      Entity.HandleActions(currentState.OnExitActions);
    LogModule<LogModuleConfigs.Global>.i(
      "{0} changed state from {1} to {2}",
      Entity.Description.name,
      currentState == null ? "(null)" : currentState.StateName,
      state == null ? "(null)" : state.StateName);
    currentState = state;
    if (currentState != null && newConfig != null) {
      currentState.Init(newConfig);
    }
    // Tasks are synced after the swap so enter actions already see the new state's task list.
    AddTaskIfNeeded(currentState);
    if (currentState != null)
      Entity.HandleActions(currentState.OnEnterActions);

    return true;
  }

  /// <summary>
  /// The applier is added to the given parent, not necessarily to this object, and replaces any
  /// earlier EffectsApplier reference.
  /// </summary>
  public void CreateEffectsApplier(GameObject parent, AnomalyEffectApplier.Config config) {
    EffectsApplier = parent.AddComponent<AnomalyEffectApplier>();
    EffectsApplier.Ctor(config);
  }

  /// <summary>
  /// Works in the xz plane from the flashlight model's position and forward vector. For example,
  /// with LightAngle 60 and distance 5, a point 2 units away and 20 degrees off-axis passes,
  /// because 20 &lt; 30 and 4 &lt; 25.
  /// </summary>
  public bool IsInFlashlight(Vector2 point, float distance) {
    var cf = Ammo.AccessoryObj as CursorFlashlight;
    if (cf == null || !HasFlashlight || IsFallen)
      return false;

    var pos = cf.Model.transform.position;
    var p = new Vector2(pos.x, cf.Model.transform.position.z);
    var direction = new Vector2(cf.Model.transform.forward.x,
                                cf.Model.transform.forward.z);
    var dot = Vector2.Dot(direction.normalized,
                          (point - p).normalized);

    var angle = Mathf.Acos(dot) * Mathf.Rad2Deg;
    return (point - p).sqrMagnitude < distance * distance &&
      angle < cf.LightAngle / 2.0f;
  }

  /// <summary>
  /// Model, unless it is inactive and a NewModel exists.
  /// </summary>
  GameObject GetCurrentModel() {
    if (Model.activeSelf || NewModel == null)
      return Model;

    return NewModel;
  }

  /// <summary>
  /// Switches each renderer's shader between the opaque and "Alpha" variants of three shader pairs
  /// and leaves other shaders alone. Accessing render.material gives each renderer its own material
  /// instance.
  /// </summary>
  public void ChangeShadersTranparency(bool transparency) {
    var model = GetCurrentModel();
    var renders = model.GetComponentsInChildren<Renderer>();
    foreach (var render in renders) {
      if (transparency && render.material.shader.name == "Custom/FrostShader") {
        render.material.shader = Shader.Find("Custom/FrostShaderAlpha");
      }
      if (!transparency && render.material.shader.name == "Custom/FrostShaderAlpha") {
        render.material.shader = Shader.Find("Custom/FrostShader");
      }
      if (transparency && render.material.shader.name == "Custom/FrostShaderCharacter") {
        render.material.shader = Shader.Find("Custom/FrostShaderCharacterAlpha");
      }
      if (!transparency && render.material.shader.name == "Custom/FrostShaderCharacterAlpha") {
        render.material.shader = Shader.Find("Custom/FrostShaderCharacter");
      }
      if (transparency && render.material.shader.name == "Shader Forge/CharacterShader") {
        render.material.shader = Shader.Find("Shader Forge/CharacterShaderAlpha");
      }
      if (!transparency && render.material.shader.name == "Shader Forge/CharacterShaderAlpha") {
        render.material.shader = Shader.Find("Shader Forge/CharacterShader");
      }
    }
  }

  /// <summary>
  /// Takes the layer name from the room's shape, or from null when outside any room, and records
  /// the room so UpdateTime only redoes this after a room change.
  /// </summary>
  void UpdateRoomLayer() {
    var layer = ShapeGenerator.GetCharRoomLayer(Entity.room == null ? null : Entity.room.Shape);
    GetCurrentModel().SetLayerRecursively(LayerMask.NameToLayer(layer));

    currentRoom = Entity.room;
  }

  public virtual void UpdateTime(double time) {
    if (currentRoom != Entity.room)
      UpdateRoomLayer();
  }

  /// <summary>
  /// OnUpdate runs before the shared per-frame steps, so a subclass's movement logic is in place
  /// before avoidance priority is recomputed.
  /// </summary>
  protected void Update() {
    OnUpdate();

    UpdatePriority();
    UpdateHealthVisual();
    UpdateAnomalyWarningVisual();
  }

  protected virtual void OnUpdate() { }

  /// <summary>
  /// Idle characters get zero avoidance radius and moving ones their full radius; the priority is
  /// refreshed every frame because squad order and Goes can change.
  /// </summary>
  private void UpdatePriority() {
    if (Agent == null)
      return;

    if (Agent.radius == AgentRadius && !Goes)
      Agent.radius = 0;
    else if (Agent.radius != AgentRadius && Goes)
      Agent.radius = AgentRadius;

    Agent.avoidancePriority = Priority;
  }

  /// <summary>
  /// Shows at most one icon. For example, with decreaseHealthWarning 3, deltas of -1, -1.5 and -0.7
  /// add up to -3.2, so the icon appears and the sum resets to 0.
  /// </summary>
  private void UpdateHealthVisual() {
    if (damageIcon != null)
      return;

    if (healthPerSecond >= 0.0f ||
        Math.Abs(healthPerSecond) < decreaseHealthWarning)
      return;

    healthPerSecond = 0.0f;
    damageIcon = DamageIcon.New(gameObject);
    OnDamageIconAppears();
  }

  /// <summary>
  /// The value moves at a rate of CameraAnomalyWarningTimeSec per second. At 60 fps and a setting
  /// of 6, it takes 10 frames to go from 0 to 1.
  /// </summary>
  private void UpdateAnomalyWarningVisual() {
    var time = Time.deltaTime * B.gameSettings.visual.Frozen.CameraAnomalyWarningTimeSec;
    visualAnomalyWarningValue = Mathf.MoveTowards(visualAnomalyWarningValue,
                                                  !visualAnomalyWarningEnable ? 0.0f : 1.0f,
                                                  time);
  }

  protected virtual void OnDamageIconAppears() { }

  /// <summary>
  /// Picking something up clears fear, freeze and flashlight; dropping takes the flashlight back
  /// only if ShouldTakeFlashlight allows it. carryBody is 1 only when carrying a Character, and
  /// carryBag only when carrying anything else.
  /// </summary>
  void SetCarryAnimations(bool carry) {
    if (carry) {
      Freeze = false;
      Fear = false;
      HasFlashlight = false;
    } else
      HasFlashlight = ShouldTakeFlashlight;
    var isChar = carried is Character;
    Animator.SetFloat("carryBody", !carry || !isChar ? 0 : 1f);
    Animator.SetFloat("carryBag", !carry || isChar ? 0 : 1f);
  }

  /// <summary>
  /// States without tasks leave the entity's list untouched. The carry task that uses the entity's
  /// own item is kept aside. If the remaining tasks already match the state's tasks in count and
  /// membership, nothing changes. For example, state {A,B} and entity {A,B,carry} match; otherwise
  /// the list is rebuilt from the state and the carry task is appended back.
  /// </summary>
  void AddTaskIfNeeded(CharacterState state) {
    if (state == null || state.Tasks == null || state.Tasks.Count == 0)
      return;

    TaskInstance freeCarryTask = null;
    ItemInstance instance;
    if (Entity.Items.ItemTasks.TryGetValue(Entity, out instance)) {
      // SingleOrDefault expects at most one task using the item's UseTask and throws if it finds
      // more.
      freeCarryTask = Entity.Tasks.SingleOrDefault(t => t.task == instance.item.UseTask);
    }

    var entityTasks = freeCarryTask == null ? Entity.Tasks : Entity.Tasks.Except(Enumerable.Repeat(freeCarryTask, 1));
    if (state.Tasks.Count == entityTasks.Count() &&
        state.Tasks.All((task) => entityTasks.Any((t) => t.task == task)))
      return;

    Entity.Tasks.Clear();
    foreach (var task in state.Tasks)
      Entity.Tasks.Add(new TaskInstance(task, this.Entity));
    if (freeCarryTask != null) {
      Entity.Tasks.Add(freeCarryTask);
    }
    // for taskLocator to interpret TaskAdded notification we need to call RebuildTasksAnyway
    Locator.RebuildTasksAnyway(Entity.Tasks);
  }

  /// <summary>
  /// Always runs at least one frame. With animSmoothTime 0.5, start 0, target 1 and 0.1 s frames,
  /// it writes 0.2, 0.4 and so on up to 1; Lerp clamps ratios above 1.
  /// </summary>
  IEnumerator AnimFloatCoroutine(string param, float target,
                                 Coroutine coroutine) {
    var time = 0.0f;
    var start = Animator.GetFloat(param);
    do {
      time += Time.deltaTime;
      var ratio = animSmoothTime <= 0 ? 1 : time / animSmoothTime;
      Animator.SetFloat(param, Mathf.Lerp(start, target, ratio));

      yield return null;
    } while (time < animSmoothTime);

    coroutine = null;
  }

  /// <summary>
  /// The carried object is held in the field while SwapModel's animator copy runs. Carried is then
  /// assigned through its setter so links and carry animations land on the new animator. After that
  /// the routine waits for Busy or no active task, attaches the object to the bone (or to Model if
  /// the bone is missing), and, for a character, triggers pickCarried and aligns the animations.
  /// </summary>
  IEnumerator CarryRoutine(ITaskLocatorHolder carried, string boneToAttach) {
    this.carried = carried;
    SwapModel();
    yield return copyAnimatorCoroutine;
    this.carried = null;
    Carried = carried;

    yield return new WaitUntil(
      () => CurrentState == CharacterState.StateType.Busy
            || Entity.ActiveTask == null);

    var bone = transform.FindChildRecursively(boneToAttach) ?? Model.transform;
    var mb = (MonoBehaviour)carried;
    var hero = carried as Character;
    if (hero != null) {
      hero.SetColliderAngle(0);
      // Shifts the carried hero by the offset between this character and the interaction point, so
      // its pose lines up before parenting.
      var delta = transform.position - Entity.InteractionEntity.Position;
      hero.transform.position += delta;
    }
    mb.SetParent(bone);
    if (hero == null) {
      mb.transform.ResetPosition();
      mb.transform.ResetRotation();
    }

    yield return new WaitUntil(() => Animator.isInitialized);
    if (hero != null) {
      hero.Animator.SetTrigger("pickCarried");
      yield return SyncCarriedAnimations();
    }
  }

  /// <summary>
  /// Returns at once; the carry itself spreads over several frames in CarryRoutine.
  /// </summary>
  public void Carry(ITaskLocatorHolder carried, string boneToAttach) {
    StartCoroutine(CarryRoutine(carried, boneToAttach));
  }

  /// <summary>
  /// force triggers death on the carried character and drops it in the same frame. Otherwise the
  /// routine waits for Busy, an initialized animator, the downCarried trigger and the end of the
  /// active task before releasing it.
  /// </summary>
  IEnumerator DropCharacterRoutine(float angle, bool force) {
    var carried = (Character)Carried;

    if (force) {
      carried.Animator.SetTrigger("death");
    } else {
      yield return new WaitUntil(
        () => CurrentState == CharacterState.StateType.Busy);
      yield return new WaitUntil(() => Animator.isInitialized);
      carried.Animator.SetTrigger("downCarried");
      yield return new WaitUntil(() => Entity.ActiveTask == null);
    }

    DropHero();
    carried.SetColliderAngle(angle);
    Carried = null;
  }

  /// <summary>
  /// After unparenting, local values equal world values. Height and roll are zeroed while yaw and
  /// pitch are kept.
  /// </summary>
  void DropHero() {
    var mb = carried as MonoBehaviour;
    mb.SetParent(null);
    var p = mb.transform.localPosition;
    var r = mb.transform.localEulerAngles;
    r.z = 0;
    p.y = 0;
    mb.transform.localPosition = p;
    mb.transform.localEulerAngles = r;
  }

  /// <summary>
  /// Puts the bag on the ground at the carrier's position and keeps only its yaw.
  /// </summary>
  void DropBag() {
    var mb = carried as MonoBehaviour;
    mb.SetParent(null);
    var p = transform.position;
    var r = mb.transform.localEulerAngles;
    r.x = 0;
    r.z = 0;
    p.y = 0;
    mb.transform.position = p;
    mb.transform.localEulerAngles = r;
  }

  /// <summary>
  /// Characters are dropped by a coroutine over several frames; props are dropped immediately.
  /// </summary>
  public void Drop(float angle, bool force = false) {
    if (Carried is Character)
      StartCoroutine(DropCharacterRoutine(angle, force));
    else {
      DropBag();
      Carried = null;
    }
  }

  /// <summary>
  /// For a target straight along +z, Atan2 gives 0 and the result is -90, which matches Angle for a
  /// yaw of 0.
  /// </summary>
  public float GetLookAtAngle(Vector3 target) {
    var diff = target - transform.position;
    return Mathf.Atan2(diff.x, diff.z) * Mathf.Rad2Deg - 90.0f;
  }

  /// <summary>
  /// AgentControl applies speed and movement animation once more before the agent is disabled for
  /// the QTE.
  /// </summary>
  public void MakeDecision(Balance.QTE qte,
                    IEnumerable<Balance.ICharacterModifyAction> action) {
    MakingDecision = SceneObj<GamePanel>.SceneInstance.ShowQTE(this, qte, action);

    AgentControl();
    Agent.enabled = false;
  }

  /// <summary>
  /// The window is only hidden while a task is still active and the window is enabled; otherwise it
  /// is destroyed. The agent is re-enabled either way.
  /// </summary>
  public void DecisionCompleted() {
    if (MakingDecision == null)
      return;

    if (Entity.ActiveTask == null || !MakingDecision.isActiveAndEnabled)
      MakingDecision.Dtor(true);
    else
      MakingDecision.gameObject.SetActive(false);
    Agent.enabled = true;
  }

  /// <summary>
  /// For example, with task Distance 3 and the holder 2.5 away, 6.25 &lt; 9, so visibility decides
  /// the result.
  /// </summary>
  public bool CanPerformTaskAtDistance() {
    var task = Entity.PotentialTask;
    if (task == null || !task.task.AtDistance ||
        task.TaskHolder.InstanceGameObject == null)
      return false;

    var distance = task.task.Distance;
    var holderPos = task.TaskHolder.InstancePos - transform.position;
    if (holderPos.sqrMagnitude > distance * distance)
      return false;

    return Locator.IsVisible(task.TaskHolder);
  }

  /// <summary>
  /// Stays false while the agent's path ends short of its destination, as with partial paths.
  /// finalTarget measures against the end of the whole queued chain.
  /// </summary>
  public bool IsTargetReached(bool finalTarget = true) {
    if (Agent.pathEndPosition != Agent.destination)
      return false;

    var destination = Agent.destination;
    if (finalTarget)
      destination = LastPathDestinationPos;
    var distance = (destination - transform.position).magnitude;
    return distance - Mathf.Epsilon <= Agent.stoppingDistance;
  }

  /// <summary>
  /// Cleanup runs only if Init assigned Entity.
  /// </summary>
  void OnDestroy() {
    if (Entity != null) {
      GameSessionControllersAggregator.Instance.OnSaveGame -= Entity.SaveFields;
      R.game.scheduler.Unschedule(Entity);
      DestroySelf();
    }
  }

  protected virtual void DestroySelf() { }

  /* This methods is used to destroy character. They can disappear and also return from it.
   * Every method that uses Disappear should add appearance method to CharacterEntity as
   * additional and notify with obj_disappeared(UID ch) and obj_appeared(UID ch) message.
   * Then Subscribe this component to these messbis.
   */
  public void Disappear(float time, bool destroy = false) {
    // An inactive object cannot run coroutines, so it disappears at once.
    if (gameObject.activeInHierarchy)
      StartCoroutine(WaitForDisappearance(time, destroy));
    else
      Disappear(destroy);
  }

  // Set chars for zone transition.
  public void SetVisibleByFade(bool show, float time) {
    // Inactive objects are ignored entirely and IsVisible stays as it was.
    if (gameObject.activeInHierarchy) {
      IsVisible = show;
      if (time > 0)
        StartCoroutine(WaitForFade(show, time));
      else
        ForceFade(show);
    }
  }

  /// <summary>
  /// Alpha shaders are switched on so the fade shows. Children are shown before fading in and
  /// hidden after fading out, and opaque shaders return only when showing.
  /// </summary>
  void ForceFade(bool show) {
    ChangeShadersTranparency(true);
    if (show) {
      SetVisible(true);
    }
    gameObject.DOFade(!show ? 0 : 1, 0);
    if (!show) {
      SetVisible(false);
    }
    if (show) {
      ChangeShadersTranparency(false);
    }
  }

  /// <summary>
  /// Same sequence as ForceFade, but the hide and the shader restore wait for the fade time.
  /// </summary>
  IEnumerator WaitForFade(bool show, float time) {
    ChangeShadersTranparency(true);
    if (show) {
      SetVisible(true);
    }
    gameObject.DOFade(!show ? 0 : 1, time);
    yield return new WaitForSeconds(time);
    if (!show) {
      SetVisible(false);
    }
    if (show) {
      ChangeShadersTranparency(false);
    }
  }

  void SetVisible(bool state) {
    // Character has two models we should make visible or not.
    if (NewModel != null)
      SetVisibleChildren(NewModel, state);
    SetVisibleChildren(Model, state);
  }

  /// <summary>
  /// Only direct children are toggled. Outerwear children other than the current one (or the
  /// default when none is worn) are skipped, so they stay hidden.
  /// </summary>
  void SetVisibleChildren(GameObject model, bool state) {
    foreach (var trans in model.transform) {
      var tr = trans as Transform;
      if (tr != null) {
        // Check for OuterWear -- we have only one model for all outerwear.
        var ouw = tr.GetComponent<OuterwearObject>();
        if (ouw != null &&
            (Ammo.CurrentOuterwear != null
              ? ouw.CurrentEquipment != Ammo.CurrentOuterwear
              : ouw.CurrentEquipment != B.worldGeneration.DefaultOuterwear))
          continue;
        tr.gameObject.SetActive(state);
      }
    }
  }

  /// <summary>
  /// Waits only when time exceeds Mathf.Epsilon, so zero-time calls finish in the same frame.
  /// </summary>
  IEnumerator WaitForDisappearance(float time, bool destroy) {
    ChangeShadersTranparency(true);
    gameObject.DOFade(0, time);
    if (time > Mathf.Epsilon)
      yield return new WaitForSeconds(time);
    Disappear(destroy);
  }

  /// <summary>
  /// A character that is not already dead is first put into anabiosis. The dead state's
  /// OnStateEnter is then run by hand on the current Animator, and AnabiosisEntity is cleared.
  /// destroy also removes the character from the squad and destroys the object instead of
  /// deactivating it.
  /// </summary>
  void Disappear(bool destroy) {
    if (destroy) {
      R.game.world.squad.RemoveCharacter(Entity);
    }

    if (CurrentState != CharacterState.StateType.Dead) {
      // We have to set char on main model.
      Anabiosis();
      var behaviour = Animator.GetBehaviour<CharacterDeadState>();
      behaviour.OnStateEnter(Animator, new AnimatorStateInfo(), 0);
      Entity.AnabiosisEntity = null;
    }

    if (destroy)
      Destroy(gameObject);
    else
      gameObject.SetActive(false);
  }

  public void AliveOnStart() {
    StartCoroutine(AliveOnStartRoutine());
  }

  /// <summary>
  /// Holds the "Alive" state at its first frame, lets subclasses react at the end of the frame,
  /// then waits a delay drawn from Entity.random before restoring the original speed.
  /// </summary>
  IEnumerator AliveOnStartRoutine() {
    var speed = Animator.speed;
    Animator.Play("Alive", -1, 0);
    Animator.speed = 0;

    yield return new WaitForEndOfFrame();
    OnAliveStarted();

    yield return new WaitForSeconds(Entity.random.NextFloat());
    Animator.speed = speed;
    OnAliveCompleted();
  }

  protected virtual void OnAliveStarted() { }

  protected virtual void OnAliveCompleted() { }

  /// <summary>
  /// Zeroes the four stats; it does not change the animator or the agent.
  /// </summary>
  public void Kill() {
    Entity.stats[Balance.StatType.Stamina].value = 0;
    Entity.stats[Balance.StatType.Warmth].value = 0;
    Entity.stats[Balance.StatType.Food].value = 0;
    Entity.stats[Balance.StatType.Health].value = 0;
  }

  /// <summary>
  /// Leaves the room's heat emitters, lays the collider flat and stops any anomaly effects before
  /// OnDie.
  /// </summary>
  public void Die() {
    Kill();
    Agent.enabled = false;
    if (Entity.CurrentRoom != null)
      Entity.CurrentRoom.HeatEmitters.Remove(Entity);

    SetColliderAngle(90.0f);

    var aee = GetComponentInChildren<AnomalyEffectApplier>();
    if (aee != null)
      aee.Stop();

    OnDie();
  }

  /// <summary>
  /// A carried character is force-dropped by its carrier with angle 0; otherwise its collider is
  /// stood upright.
  /// </summary>
  public void Reanimate() {
    Agent.enabled = true;
    if (Carrier != null)
      Carrier.Drop(0, true);
    else
      SetColliderAngle(0);

    ALights.Reset();
    OnReanimate();
  }

  /// <summary>
  /// Pitches the root by angle and counter-rotates Model by -angle, so the collider lies flat at 90
  /// while the model keeps its pose.
  /// </summary>
  protected void SetColliderAngle(float angle) {
    var rot = transform.eulerAngles;
    rot.x = angle;
    var invRot = Model.transform.localEulerAngles;
    invRot.x = -angle;
    transform.eulerAngles = rot;
    Model.transform.localEulerAngles = invRot;
    OnSetColliderAngle(angle);
  }

  protected virtual void OnSetColliderAngle(float angle) { }

  /// <summary>
  /// Order: stop moving, disable the agent, close any QTE, then drop what it carries or get
  /// dropped. A carrier drops it only when there is no AnabiosisEntity or that entity is not on.
  /// Finally it lies flat, notifies subclasses and swaps the model.
  /// </summary>
  public void Anabiosis() {
    StopMoving();
    Agent.enabled = false;
    if (MakingDecision != null)
      MakingDecision.Dtor(true);


    if (Carried != null)
      Drop(90, true);
    else if (Carrier != null && (Entity.AnabiosisEntity == null || !Entity.AnabiosisEntity.IsOn)) {
      Carrier.Drop(90, true);
    }
    SetColliderAngle(90.0f);

    OnAnabiosis();
    SwapModel();
  }

  protected virtual void OnReanimate() { }

  protected virtual void OnAnabiosis() { }

  /// <summary>
  /// Dead or disappeared characters are ignored. The agent is disabled during the move so it does
  /// not pull the transform back, and the current height is kept. A carried character is not moved.
  /// </summary>
  public void TeleportTo(Vector3 pos, bool stop = true) {
    if (CurrentState == CharacterState.StateType.Dead ||
        CurrentState == CharacterState.StateType.Disappear) return;

    if (stop) {
      StopMoving();
      OnTeleport();
    }

    var agentState = Agent.enabled;
    Agent.enabled = false;
    if (Carrier == null) {
      pos.y = transform.position.y;
      transform.position = pos;
    }
    Agent.enabled = agentState;
  }

  protected virtual void OnTeleport() { }

  /// <summary>
  /// Always updates the damage accumulator. Animator triggers are skipped before initialization,
  /// during an animator copy, and in Dead, Disappear or Carried. Health at or below 0 triggers
  /// anabiosis unless the active task restricts it; positive health during anabiosis with an
  /// AnabiosisEntity triggers alive.
  /// </summary>
  public void HealthChanged(float health, float delta) {
    if (delta > 0)
      healthPerSecond = 0;
    else
      healthPerSecond += delta;

    if (!Animator.isInitialized)
      return;

    if (copyAnimatorCoroutine != null)
      return;

    switch (CurrentState) {
      case CharacterState.StateType.Dead:
      case CharacterState.StateType.Disappear:
      case CharacterState.StateType.Carried:
        return;
      default:
        var healthLow = health <= 0;
        var inAnabiosis = CurrentState == CharacterState.StateType.Anabiosis;
        if (healthLow && !inAnabiosis) {
          if (Entity.ActiveTask == null ||
              !Entity.ActiveTask.task.RestrictAnabiosis)
            Animator.SetTrigger("anabiosis");
        } else if (!healthLow && (inAnabiosis && Entity.AnabiosisEntity != null))
          Animator.SetTrigger("alive");
        break;
    }
  }

  public virtual void NotifyToSwitchOnOffFlashlight(RoomEntity room, bool isOn) {
  }

  protected virtual void OnDie() { }

  /// <summary>
  /// Does nothing while StopAgent is set, so a stopped agent keeps its last speed.
  /// </summary>
  protected void AgentControl() {
    if (StopAgent)
      return;

    var speed = CurrentSpeed;
    Agent.speed = speed;

    ControlMoveAnim(speed);
  }

  /// <summary>
  /// The order matters: the animator is found inside the model, the agent needs the description's
  /// speeds, and Initialize needs Entity's tasks. The save handler is removed again in OnDestroy.
  /// </summary>
  public virtual void Init(CharacterEntity entity, bool appearance = false) {
    Entity = entity;
    GameSessionControllersAggregator.Instance.OnSaveGame += Entity.SaveFields;
    ModelInit();
    AnimatorInit();
    AmmunitionInit();
    NavAgentInit();
    Initialize(appearance);
  }

  /// <summary>
  /// Also finds an inactive TaskLocator; ObjectHighlight is optional and is passed to the locator
  /// as null when missing.
  /// </summary>
  void Initialize(bool appearance) {
    Entity.SetCharacter(this);

    Locator = GetComponentInChildren<TaskLocator>(true);

    var oh = GetComponent<ObjectHighlight>();
    if (oh != null)
      oh.Init();

    Locator.Init(Entity, Entity.Tasks, oh, null);
    OnInitialize(appearance);
  }

  protected virtual void OnInitialize(bool appearance) { }

  /// <summary>
  /// Each call adds a new agent component. AgentRadius is captured from its initial radius.
  /// </summary>
  void NavAgentInit() {
    if (modifiedAgent) {
      LogModule<LogModuleConfigs.Global>.
        e("You are trying to use NavMeshAgentModified, which is not stable! Uncheck modifiedAgent in Hero or NPC prefab to switch on stable NavMeshAgent implementaion.");
      Agent = gameObject.AddComponent<NavMeshAgentModified>();
    } else
      Agent = gameObject.AddComponent<NavMeshAgentSynchronized>();
    ConfigurateSpeed(Entity.Description);
    AgentRadius = Agent.radius;
  }

  /// <summary>
  /// Also called from SwapModel, so a new description's speeds and acceleration take effect
  /// immediately.
  /// </summary>
  void ConfigurateSpeed(Balance.CharacterDescription description) {
    walkSpeed = description.WalkSpeed;
    runSpeed = description.RunSpeed;
    walkAnimSyncRate = description.WalkAnimSyncRate;
    runAnimSyncRate = description.RunAnimSyncRate;
    Agent.acceleration = description.AccelerationRate;
  }

  /// <summary>
  /// Every outerwear child found by name gets an OuterwearObject. All but the worn one, or the
  /// default when none is worn, are hidden.
  /// </summary>
  void OuterwearInit() {
    var current = Entity.CurrentOuterwear == null ? B.worldGeneration.DefaultOuterwear.OuterwearName : Entity.CurrentOuterwear.OuterwearName;

    foreach (var ouw in Entity.Description.Outerwear.outerwear) {
      var t = Model.transform.FindChildRecursively(ouw.OuterwearName);
      if (t != null) {
        var ouwObj = t.gameObject.AddComponent<OuterwearObject>();
        ouwObj.Init(this, ouw);

        if (t.name != current) {
          t.SetActive(false);
        }
      }
    }
  }

  /// <summary>
  /// Parents the lights under the "bind_pelvis01" bone.
  /// </summary>
  void AnomalyLightsInit() {
    ALights = Instantiate(B.gameSettings.WorldGenerationSettings.AnomalyLightsPrefab.asset);
    ALights.gameObject.SetParent(transform.FindChildRecursively("bind_pelvis01"));
  }

  void AmmunitionInit() {
    Ammo = new Ammunition(this);
    OnAmmunitionInit();
  }

  protected virtual void OnAmmunitionInit() { }

  /// <summary>
  /// Keeps an already assigned Model and otherwise instantiates the description's model. ModelMesh
  /// is its "model01" child, or null. The model is then placed at the holder's origin.
  /// </summary>
  void ModelInit() {
    Points = GetComponentsInChildren<InteractionPoint>(true);
    Model = Model ?? Instantiate(Entity.Description.model.asset);
    var model = Model.transform.FindChildRecursively("model01");
    ModelMesh = model == null ? null : model.gameObject;
    OnModelInit();

    OuterwearInit();

    Model.SetParent(modelHolder);

    Model.transform.localPosition = Vector3.zero;
    Model.transform.localEulerAngles = Vector3.zero;

    IsVisible = true;

    AnomalyLightsInit();
    UpdateRoomLayer();

    ChangeShadersTranparency(true);
    ChangeShadersTranparency(false);
  }

  protected virtual void OnModelInit() { }

  /// <summary>
  /// Entity.Description.animatorController must be an AnimatorOverrideController, or the cast for
  /// clips throws. Each state behaviour with an entry in Entity.StateDesc is configured here.
  /// </summary>
  void AnimatorInit() {
    Animator = Model.GetComponentInChildren<Animator>();
    Animator.runtimeAnimatorController = Entity.Description.animatorController;
    Animator.applyRootMotion = true;
    Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

    animatorController = Animator.runtimeAnimatorController;
    clips = ((AnimatorOverrideController)Animator.runtimeAnimatorController).clips;
    hasFlashlightLayer = Animator.GetLayerIndex("Flashlight");
    leftHandLayer = Animator.GetLayerIndex("LeftHand");

    var behaviours = Animator.GetBehaviours<CharacterState>();
    foreach (var behaviour in behaviours) {
      Balance.CharStateConfig config;
      if (Entity.StateDesc.TryGetValue(behaviour.State, out config))
        SetCharacterStateConfig(behaviour, config);
    }

    OnAnimatorInit();
  }

  /// <summary>
  /// Always stores the config. With onFly, the current state is re-entered through
  /// SetCharacterState; any other state is only re-initialized.
  /// </summary>
  private void SetCharacterStateConfig(CharacterState state,  Balance.CharStateConfig config, bool onFly = false) {
    Entity.StateDesc[state.State] = config;
    if (onFly && CurrentState == state.State) {
      SetCharacterState(state, config);
    } else {
      state.Init(config);
    }
  }

  public void SetCharacterStateConfig(CharacterState.StateType type, Balance.CharStateConfig config, bool onFly) {
    // Single throws unless exactly one behaviour has the given type.
    CharacterState state = Animator.GetBehaviours<CharacterState>().Single(s => s.State == type);
    SetCharacterStateConfig(state, config, onFly);
  }

  protected virtual void OnAnimatorInit() { }

  /// <summary>
  /// dif maps speed onto the 0–1 walk-to-run range: walk 2, run 4 and speed 3 give 0.5, speed 5
  /// clamps to 1, and equal speeds give 0. syncRate is velocity times the gait's sync rate, so
  /// velocity 2 at rate 0.5 gives 1.
  /// </summary>
  protected void ControlMoveAnim(float speed) {
    var agentVelocity = Agent.velocity.magnitude;
    var needMove = agentVelocity > moveAnimMinThreshold;
    var syncRate = agentVelocity * (!IsRunning ? walkAnimSyncRate : runAnimSyncRate);
    // A carried character has its speedModifier set by the carrier, below, instead of here.
    if (Carrier == null)
      Animator.SetFloat("speedModifier", syncRate);

    var dif = !Mathf.Approximately(runSpeed, walkSpeed) ?
              Mathf.Clamp01((speed - walkSpeed) / (runSpeed - walkSpeed)) : 0;
    Animator.SetBool("needMove", needMove);
    Animator.SetFloat("speed", dif);

    if (HasFlashlight) {
      Animator.SetLayerWeight(hasFlashlightLayer, !IsRunning ? 1.0f : 0.0f);
      Animator.SetLayerWeight(leftHandLayer, !IsRunning ? 0.0f : 1.0f);
    }

    if (Carried != null) {
      var heroCarried = Carried as Character;
      // Workaround for non-Character props to sync positions
      if (heroCarried == null) {
        var carriedProp = (PropsEntity)Carried.Holder;
        if (carriedProp.room != Entity.CurrentRoom) {
          if (carriedProp.room != null) {
            carriedProp.room.Props.Remove(carriedProp);
          } else {
            R.game.world.CurrentZone.OtherProps.Remove(carriedProp);
          }
          carriedProp.room = Entity.CurrentRoom;
          if (carriedProp.room != null) {
            carriedProp.room.Props.Add(carriedProp);
          } else {
            R.game.world.CurrentZone.OtherProps.Add(carriedProp);
          }
        }

        carriedProp.Position = Entity.TilePosition;
      } else {
        // The carried hero's walk blend follows the carrier. When the carrier stands, its
        // speedModifier is 1.
        heroCarried.Animator.SetFloat("carriedWalk", !needMove ? 0.0f : 1.0f);
        heroCarried.Animator.SetFloat("speedModifier",
                                      !needMove ? 1.0f : syncRate);

        if (needMove != needMoveOnLastFrame) {
          StartCoroutine(SyncCarriedAnimations());
        }
      }
    }

    needMoveOnLastFrame = needMove;
  }

  #region GIZMOS

  /// <summary>
  /// Draws only when debugPathVisualizer is on. lastPath is also recorded here, so it is refreshed
  /// only while gizmos are drawn.
  /// </summary>
  void OnDrawGizmos() {
    if (Agent == null || !B.gameSettings.debugPathVisualizer)
      return;

    var circlePosition = transform.position + Vector3.up;
    Gizmos.color = Color.red;
    Gizmos.DrawWireSphere(circlePosition, Agent.radius);

    if (Agent.enabled && Agent.hasPath) {
      lastPath = Agent.path;
      Gizmos.DrawSphere(Agent.pathEndPosition, Agent.radius * 2);
      Gizmos.color = Color.blue;
      Gizmos.DrawSphere(Agent.destination, Agent.radius);

      NavMeshHit hit;
      if (NavMesh.Raycast(transform.position, Agent.destination,
                          out hit, NavMesh.AllAreas)) {
        Gizmos.DrawLine(circlePosition, hit.position + Vector3.up);
      }
    }

    NavMeshHit edgeHit;
    if (NavMesh.FindClosestEdge(transform.position, out edgeHit,
                                NavMesh.AllAreas)) {
      Gizmos.DrawWireSphere(edgeHit.position, Agent.radius);
    }

    if (lastPath != null) {
      Gizmos.color = lastPath.status != NavMeshPathStatus.PathComplete ?
                     Color.magenta : Color.red;
      if (drawGizmosDetailsPath) {
        var corners = lastPath.corners;
        var distance = 0.0f;

        for (int i = 1; i < corners.Length; i++) {
          Vector3 a = corners[i - 1] + Vector3.up,
              b = corners[i] + Vector3.up;
          distance += (a - b).magnitude;

          Gizmos.DrawLine(a, b);
        }
      } else if (Agent.enabled){
        Gizmos.DrawLine(circlePosition,
                        Agent.pathEndPosition + Vector3.up);
      }
    }

    DrawGizmos();
  }

  protected virtual void DrawGizmos() { }

  #endregion

  /// <summary>
  /// Waits one frame, then until the carrier is out of transition and both animators are in looping
  /// states. It then replays the carrier's current state at the carried character's normalized
  /// time.
  /// </summary>
  IEnumerator SyncCarriedAnimations() {
    // Required sync by ending of anim.
    // After sync they become in line
    yield return null;

    var carried = Carried as Character;
    yield return new WaitUntil(() => {
      return !Animator.IsInTransition(0) &&
             Animator.GetCurrentAnimatorStateInfo(0).loop &&
             (carried == null || carried.Animator.GetCurrentAnimatorStateInfo(0).loop);
    });

    if (carried != null) {
      var carState = carried.Animator.GetCurrentAnimatorStateInfo(0);
      var normalizedTime = carState.normalizedTime;
      Animator.Play(Animator.GetCurrentAnimatorStateInfo(0).fullPathHash, -1,
        normalizedTime);
    }
  }

  public virtual void ResetRotationAnimation() {
    Model.transform.localRotation = Quaternion.identity;
  }

  /// <summary>
  /// Sets the facing first: AnyAngle keeps the current angle, distance tasks face the target, and
  /// other tasks use the interaction point's angle. A fresh override controller is then built and
  /// the flashlight, tool and pose bools are set. The task animation is applied once the animator
  /// has initialized.
  /// </summary>
  public void PrepareTaskAnimations() {
    if (Entity.ActiveTask == null) {
      LogModule<LogModuleConfigs.Global>.e("[PrepareTaskAnimations] Character has no active task");
      return;
    }
    var task = Entity.ActiveTask.task;

    ResetRotationAnimation();
    if (Entity.InteractionEntity.AnyAngle)
      CurrentTaskAngle = Angle;
    else
      CurrentTaskAngle = !Entity.ActiveTask.task.AtDistance ?
        Entity.InteractionEntity.Angle :
        GetLookAtAngle(Entity.InteractionEntity.Position);

    var newController = new AnimatorOverrideController();
    newController.runtimeAnimatorController = animatorController;

    // The returned pair is the extra time before the action and the time needed to stop it; both
    // are stored on the entity.
    var time = PrepateTaskAnimations(newController, task);
    Entity.TaskAddTime = time.Key;
    Entity.TaskStopAnimTime = time.Value;

    Animator.runtimeAnimatorController = newController;
    var equipEquipment = task.EquipmentRequired && task.WhatEquipment.EquipItemAnimationRequire;
    var EquipCustomModel = (task.EquipCustomModels)
      ? task.CustomModels.Count((model) => { return model.EquipItemAnimationRequire; })
      : 0;

    // Logs an error when more than one equip animation would be needed, but carries on.
    if (equipEquipment && EquipCustomModel>0)
      LogModule<LogModuleConfigs.Global>.e("Task {0} requires multiple equip/disarm animations by its equipment and custom models! It is forbidden.", task.name);
    else if (EquipCustomModel > 1)
      LogModule<LogModuleConfigs.Global>.e("Task {0} requires multiple equip/disarm animations by its custom models! It is forbidden.", task.name);

    var putFlashlightOff = task.NeedToPutFlashlight && HasFlashlight;
    Animator.SetBool("toolsNeed", equipEquipment || EquipCustomModel > 0);
    Animator.SetBool("changePoseNeed", Entity.InteractionEntity.OverrideChangePose || task.ChangePoseAnimation);
    Animator.SetBool("flashlightNeedToPut", putFlashlightOff);
    if (task.FlashlightLayerOff && !putFlashlightOff) {
      HasFlashlight = false;
    }
    // if task.FlashlightLayerOff is false -- we will not change hasFlashlight switch.
    // If we have flashlight we are holding it and continue doing smth.
    if (waitForAnimInit != null)
      StopCoroutine(waitForAnimInit);
    waitForAnimInit = StartCoroutine(WaitForAnimatorInitialized(task.InteractionAnimation));
  }

  /// <summary>
  /// Returns (time added before the action, time to stop afterwards). For example, with a
  /// flashlight in hand (put 0.5, take 0.6) and a tool (equip 1.0, disarm 0.8), the result is (1.5,
  /// 1.4). A pose from the interaction entity takes precedence over the task's own pose.
  /// </summary>
  KeyValuePair<float, float> PrepateTaskAnimations(AnimatorOverrideController newController,
                                                   Balance.Task task) {
    var addTime = 0.0f;
    var stopAnimTime = 0.0f;
    var interactionType = task.InteractionAnimation;

    if (task.NeedToPutFlashlight) {
      var put = FindClip(task.PutFlashlight.Key);
      var take = FindClip(task.PutFlashlight.Value);
      newController["PutFlashlight"] = put;
      newController["TakeFlashlight"] = take;
      // Flashlight clips are always overridden, but their time counts only when the flashlight is
      // in hand.
      if (HasFlashlight) {
        addTime += put.length;
        stopAnimTime += take.length;
      }
      Animator.GetBehaviour<PutFlashlight>().OffLight = task.OffLight;
    }

    var equipEquipment = task.EquipmentRequired && task.WhatEquipment.EquipItemAnimationRequire;
    var equipCustomModel = task.EquipCustomModels &&
        task.CustomModels.Any( (model) => { return model.EquipItemAnimationRequire; });
    if(equipEquipment || equipCustomModel) {
      AnimationClip equip, disarm;
      if (equipEquipment) {
        equip = FindClip(task.WhatEquipment.EquipDisarmPair.Key);
        disarm = FindClip(task.WhatEquipment.EquipDisarmPair.Value);
      } else {
        var modelWithRequiredAnimation =
            task.CustomModels.Find((model) => { return model.EquipItemAnimationRequire; });
        equip = FindClip(modelWithRequiredAnimation.EquipDisarmPair.Key);
        disarm = FindClip(modelWithRequiredAnimation.EquipDisarmPair.Value);
      }
      newController["EquipTool"] = equip;
      newController["DisarmTool"] = disarm;

      addTime += equip.length;
      stopAnimTime += disarm.length;
    }

    if (Entity.InteractionEntity.OverrideChangePose) {
      var pose = FindClip(Entity.InteractionEntity.PoseAnimtaionsPair.Key);
      var idle = FindClip(Entity.InteractionEntity.PoseAnimtaionsPair.Value);
      newController["NewPose"] = pose;
      newController["OldPose"] = idle;

      addTime += pose.length;
      stopAnimTime += idle.length;
    } else if (task.ChangePoseAnimation) {
      var pose = FindClip(task.PoseAnimtaionsPair.Key);
      var idle = FindClip(task.PoseAnimtaionsPair.Value);
      newController["NewPose"] = pose;
      newController["OldPose"] = idle;

      addTime += pose.length;
      stopAnimTime += idle.length;
    }

    newController["TaskAction"] = FindClip(interactionType);

    return new KeyValuePair<float, float>(addTime, stopAnimTime);
  }

  /// <summary>
  /// The name must match an original clip in clips; otherwise Array.Find returns null and the
  /// member access throws.
  /// </summary>
  AnimationClip FindClip(string name) {
    return Array.Find(clips, clip => clip.originalClip.name == name)
               .overrideClip;
  }

  IEnumerator WaitForAnimatorInitialized(
    CharacterInteractionAnimationsType animationType) {
    yield return new WaitUntil(() => Animator.isInitialized);
    TaskAnimationType = animationType;
    waitForAnimInit = null;
  }

  /// <summary>
  /// Also stops the task and clears the queue. ResetPath is skipped on a disabled agent because it
  /// needs an active one.
  /// </summary>
  public void StopMoving() {
    Entity.HandleAction(new Balance.StopTaskAction());
    TaskAnimationType = CharacterInteractionAnimationsType.none;
    paths.Clear();
    if (Agent.enabled)
      Agent.ResetPath();
  }

  /// <summary>
  /// Scans modelHolder's children for an active and an inactive model. With both, it activates the
  /// other one and hands the active one to CopyAnimator for destruction. With only an active model
  /// and a new description, it clones that model and stores it as NewModel. In every case speeds
  /// are reconfigured and visibility reapplied. Returns null when no model changed.
  /// </summary>
  public GameObject SwapModel(Balance.CharacterDescription newDescription = null) {
    GameObject currentModel = null;
    GameObject nextModel = null;

    for (int i = 0; i < modelHolder.childCount; i++) {
      var child = modelHolder.GetChild(i);
      if (child.gameObject.activeInHierarchy)
        currentModel = child.gameObject;
      else
        nextModel = child.gameObject;
    }

    GameObject createdModel = null;
    if (currentModel != null && nextModel != null) {
      nextModel.SetActive(true);
      SwapAnimator(nextModel.GetComponentInChildren<Animator>(), Entity.Description, currentModel);
      currentModel.SetActive(false);
      UpdateRoomLayer();
      createdModel = nextModel;
    } else if (currentModel != null && nextModel == null && newDescription != null) {
      var createdClone = Instantiate(newDescription.model.asset);

      createdClone.SetParent(modelHolder);
      createdClone.transform.localPosition = Vector3.zero;
      createdClone.transform.localEulerAngles = Vector3.zero;

      SwapAnimator(createdClone.GetComponentInChildren<Animator>(), newDescription);
      Model.SetActive(false);
      NewModel = createdClone;

      UpdateRoomLayer();
      ChangeShadersTranparency(true);
      ChangeShadersTranparency(false);
      createdModel = createdClone;
    }

    ConfigurateSpeed(newDescription.QQ(Entity.Description));
    SetVisibleByFade(IsVisible, 0);
    return createdModel;
  }

  /// <summary>
  /// An interrupted copy switches back to reverseAnimator, so the new copy reads values from an
  /// animator that has all of them.
  /// </summary>
  void SwapAnimator(Animator newAnimator,
                    Balance.CharacterDescription description,
                    GameObject oldModel = null) {
    if (copyAnimatorCoroutine != null) {
      StopCoroutine(copyAnimatorCoroutine);
      if (reverseAnimator != null)
        Animator = reverseAnimator;
    }
    copyAnimatorCoroutine =
        StartCoroutine(CopyAnimator(newAnimator, description, oldModel));
  }

  /// <summary>
  /// Captures parameters, layer weights, the current state and anabiosis fuel from the old
  /// animator, then switches Animator to the new one. After a frame it reapplies everything,
  /// rebuilds any task override, replays the old state at its old time, and re-enters the matching
  /// state if none is current.
  /// </summary>
  IEnumerator CopyAnimator(Animator newAnimator,
                           Balance.CharacterDescription description,
                           GameObject oldModel = null) {
    // Standard animator work build to work with two animators according state.
    // We use this to swap animators to copy its values into another animator
    // and then replace original animator in character with new animator.

    // Copy parameters and states to new animator.
    // Then replace animator in character with information from new
    // animator and disable new animator.
    RuntimeAnimatorController newController = description.animatorController;

    // Captured before InitStates and written back only if still positive and an AnabiosisEntity
    // exists.
    var anabiosisFuel = Entity.AnabiosisEntity != null
        ? Entity.AnabiosisEntity.Fuel
        : 0;

    Animator oldAnimator = Animator;
    var state = oldAnimator.GetCurrentAnimatorStateInfo(0);
    var stateHash = state.fullPathHash;
    var oldTime = state.normalizedTime;

    var parametersPerType = new Dictionary
      <AnimatorControllerParameterType, Dictionary<string, object>>();

    // I think AnimatorControllerParameterType we used are suiteable to hardcode
    parametersPerType.Add(AnimatorControllerParameterType.Trigger,
                          new Dictionary<string, object>());
    // WARNING! if there is no triggers our copy colroutine will fail!
    // Add fake trigger in hud_controller.
    parametersPerType.Add(AnimatorControllerParameterType.Bool,
                          new Dictionary<string, object>());
    parametersPerType.Add(AnimatorControllerParameterType.Int,
                          new Dictionary<string, object>());
    parametersPerType.Add(AnimatorControllerParameterType.Float,
                          new Dictionary<string, object>());
    // Only the four types listed above are copied. Triggers are read with GetBool, which reports
    // whether they are pending.
    foreach (var param in oldAnimator.parameters) {
      Dictionary<string, object> parameters;
      if (!parametersPerType.TryGetValue(param.type, out parameters))
        continue;
      switch (param.type) {
        case AnimatorControllerParameterType.Bool:
        case AnimatorControllerParameterType.Trigger:
          parametersPerType[param.type].Add(param.name,
                                            oldAnimator.GetBool(param.name));
          break;
        case AnimatorControllerParameterType.Int:
          parametersPerType[param.type].Add(param.name,
                                            oldAnimator.GetInteger(param.name));
          break;
        case AnimatorControllerParameterType.Float:
          parametersPerType[param.type].Add(param.name,
                                            oldAnimator.GetFloat(param.name));
          break;
      }
    }

    var layers = new float[oldAnimator.layerCount];
    for (var i = 0; i < layers.Length; ++i) {
      layers[i] = oldAnimator.GetLayerWeight(i);
    }

    // Should be before setting parameters - assigning trigger.

    newAnimator.runtimeAnimatorController = newController;
    // From here on every Animator access, including CurrentState, uses the new animator.
    Animator = newAnimator;
    reverseAnimator = oldAnimator;
    Entity.InitStates(description);
    var newBehaviours = newAnimator.GetBehaviours<CharacterState>();
    foreach (var newBehaviour in newBehaviours) {
      Balance.CharStateConfig cfg;
      if (Entity.StateDesc.TryGetValue(newBehaviour.State, out cfg))
        newBehaviour.Init(cfg);
    }

    // Captured before the frame wait and used later to pick the behaviour to enter if no state has
    // entered by itself.
    var oldState = CurrentState;
    yield return new WaitForEndOfFrame();

    foreach (var param in parametersPerType) {
      foreach (var pair in param.Value) {
        switch (param.Key) {
          case AnimatorControllerParameterType.Trigger:
            // Only triggers that were pending are fired again.
            if ((bool) pair.Value)
              newAnimator.SetTrigger(pair.Key);
            break;
          case AnimatorControllerParameterType.Bool:
            newAnimator.SetBool(pair.Key, (bool) pair.Value);
            break;
          case AnimatorControllerParameterType.Int:
            newAnimator.SetInteger(pair.Key, (int) pair.Value);
            break;
          case AnimatorControllerParameterType.Float:
            newAnimator.SetFloat(pair.Key, (float) pair.Value);
            break;
        }
      }
    }

    for (var i = 0; i < layers.Length; ++i) {
      newAnimator.SetLayerWeight(i, layers[i]);
    }

    newAnimator.applyRootMotion = true;
    animatorController = newController;
    clips =
        ((AnimatorOverrideController) newController).clips;
    hasFlashlightLayer = newAnimator.GetLayerIndex("Flashlight");
    leftHandLayer = newAnimator.GetLayerIndex("LeftHand");
    // Clears the task animation left over from the old animator; an active task sets it again
    // below.
    TaskAnimationType = CharacterInteractionAnimationsType.none;

    if (oldModel != null) {
      Destroy(oldModel);
    }

    // The task's override controller is rebuilt on the new base controller. Its timing result is
    // discarded because the task is already running.
    if (Entity.ActiveTask != null) {
      var newControllerOverride = new AnimatorOverrideController();
      newControllerOverride.runtimeAnimatorController = newController;
      PrepateTaskAnimations(newControllerOverride, Entity.ActiveTask.task);
      Animator.runtimeAnimatorController = newControllerOverride;
      yield return new WaitForEndOfFrame();
    }

    if (Entity.ActiveTask != null)
      TaskAnimationType = Entity.ActiveTask.task.InteractionAnimation;

    // HACK: Animator in new model doesn't return true.
    Animator.Play(stateHash, -1, oldTime);
    // Waits until the new animator is really in the old state before restoring fuel and state.
    yield return new WaitUntil(
      () => newAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash ==
            stateHash);

    if (anabiosisFuel > 0 && Entity.AnabiosisEntity != null) {
      Entity.AnabiosisEntity.Fuel = anabiosisFuel;
    }

    if (currentState == null) {
      SetCharacterState(newBehaviours
            .First(s => s.State == oldState));
    }

    // Layer weights are applied again after Play.
    for (var i = 0; i < layers.Length; ++i) {
      Animator.SetLayerWeight(i, layers[i]);
    }

    copyAnimatorCoroutine = null;
  }

  /// <summary>
  /// Compares squared distances. For example, distance 3 and offset (2,0,2) give 8 &lt; 9, so the
  /// result is true.
  /// </summary>
  public bool IsCloseEnough(ITaskHolder holder, float distance) {
    return (holder.InstancePos - transform.position).sqrMagnitude <
      distance * distance;
  }

  /// <summary>
  /// Tasks in progress are ignored unless this character is about to take them as its
  /// PotentialTask.
  /// </summary>
  protected bool HasTargetTasks(IEnumerable<TaskInstance> source,
                                IEnumerable<Balance.Task> target) {
    if (source == null)
      return false;

    var sourceFiltered = source.Where(sourceTask => !sourceTask.IsInProgress || Entity.PotentialTask == sourceTask);
    // Return only these TaskHolder that has available target Tasks.
    return sourceFiltered.Any(sourceTask => target.Any(targetTask => sourceTask.task == targetTask));
  }

  /// <summary>
  /// result true keeps the queued paths and only refreshes lastPathDestinationPos. Otherwise the
  /// queue is rebuilt after the destination passes IsValidDestination. The queue is emptied
  /// whenever the result is false.
  /// </summary>
  protected bool PreparePaths(Vector3 destination, bool result = false) {
    if (!result)
      paths.Clear();

    result = result || IsValidDestination(destination) &&
      PreparePaths(transform.position, destination, paths, maxAttemptsCount);

    if (result) {
      var lastPath = paths.LastOrDefault();
      lastPathDestinationPos = lastPath.corners.Last();
      // Only when logCharacterAgent is on, a path ending more than 0.6 from the destination
      // horizontally counts as failed. For example, destination (5,0,5) and last corner (5,1,5.8)
      // give 0.8 after height alignment.
      if (B.worldGeneration.Editor.logCharacterAgent) {
        Vector3 destinationInPathYPos = destination;
        destinationInPathYPos.y = lastPathDestinationPos.y;
        var posDif = lastPathDestinationPos - destinationInPathYPos;
        if (posDif.magnitude > 0.6f){
          LogModule<LogModuleConfigs.Global>.e(
            "Prepared path last point ({0}) is too far from destination point position({1}). Distance is {2}.",
            lastPathDestinationPos,
            destinationInPathYPos,
            (lastPathDestinationPos - destinationInPathYPos).magnitude);
          result = false;
        }
      }
    }
    if (!result)
      paths.Clear();
    return result;
  }

  /// <summary>
  /// Every destination is accepted during a zone transition; otherwise the destination, converted
  /// by ToGrid, must lie inside the zone border.
  /// </summary>
  protected bool IsValidDestination(Vector3 destination) {
    return SceneObj<GamePanel>.SceneInstance.NextZoneTransition ||
      R.game.world.CurrentZone.Shape.shape.border.
        ContainsPoint(B.ABC.ToGrid(destination));
  }

  protected bool GetBlockerDoor() {
    DoorEntity door;
    TaskLocator locator;
    GetBlockerDoor(out door, out locator);
    return door != null;
  }

  /// <summary>
  /// Scans objects under the mouse for furniture listed in the zone's Blockers. It returns the
  /// first locked door that has a PredefinedCommonPropsInstantiator whose isBlocker is false; doors
  /// without an instantiator are skipped.
  /// </summary>
  protected void GetBlockerDoor(out DoorEntity doorEntity, out TaskLocator taskLocator) {
    doorEntity = null;
    taskLocator = null;
    var zone = R.game.world.CurrentZone;
    for (int i = 0; i < InputController.ObjectsUnderMouse.Count; ++i) {
      var furniture = InputController.ObjectsUnderMouse[i].GetComponent<Furniture>();
      if (furniture == null || !zone.Blockers.Contains(furniture.Entity)) {
        continue;
      }
      var doors = furniture.GetComponentsInChildren<Door>();
      for (int j = 0; j < doors.Length; ++j) {
        Door door = doors[j];
        if (!door.IsLocked) {
          continue;
        }
        var instantiator = doors[j].GetComponent<PredefinedCommonPropsInstantiator>();
        if (instantiator != null && !instantiator.isBlocker) {
          doorEntity = door.Entity;
          taskLocator = furniture.Locator;
          return;
        }
      }
    }
  }

  /// <summary>
  /// Every calculated path is enqueued, even a partial one, and a complete path ends the chain. A
  /// partial path with attempts left continues from its last corner. A single-corner path sitting
  /// at from can use TryJump, when fallbacks are enabled, to step to a nearby NavMesh point. Each
  /// continuation uses up one attempt.
  /// </summary>
  public bool PreparePaths(Vector3 from, Vector3 to,
                           Queue<NavMeshPath> paths, int attempts) {
    var path = new NavMeshPath();
    if (NavMesh.CalculatePath(from, to,
                              NavMesh.AllAreas, path)) {
      paths.Enqueue(path);
      if (path.status == NavMeshPathStatus.PathComplete)
        return true;
      var corners = path.corners;
      if (path.status == NavMeshPathStatus.PathPartial && attempts-- > 0) {
        // Build new path from the end of last.
        if (corners.Length > 1)
          return PreparePaths(corners.Last(), to, paths, attempts);

        Vector3 jump;
        if (B.worldGeneration.Editor.tryPathsFallback &&
            from == corners.Last() &&
            TryJump(paths, from, to, out jump, maxAttemptsCount)) {
          Debug.DrawLine(from, jump, Color.blue, debugTime);
          return PreparePaths(jump, to, paths, attempts);
        }
      }
    }

    if (attempts == 0)
      LogModule<LogModuleConfigs.Global>.e("{0} PreparePaths failed because of attempts!", Entity.name);
    if (B.worldGeneration.Editor.logCharacterAgent)
      LogModule<LogModuleConfigs.Global>.
        i("Character {0} can't build path with status {1}.", Entity.name,
          path.status);

    return false;
  }

  public static void DrawPaths(IEnumerable<NavMeshPath> paths,
                               float duration = 0.0f) {
  }

  public static void DrawPath(NavMeshPath path, Color color, float duration = 0.0f) {
  }

  /// <summary>
  /// Used only inside one room and when no blocker door is under the mouse. The direction comes
  /// from the latest queued corner that differs from from, pointing through from; without such a
  /// corner it is the direction to the target. Lengths shrink in steps of navMeshSnotJumpLength /
  /// attempts, so 0.02 with 50 attempts gives steps of 0.0004.
  /// </summary>
  protected bool TryJump(IEnumerable<NavMeshPath> paths,
                         Vector3 from, Vector3 to, out Vector3 jump, int attempts) {
    jump = from;
    if (R.game.world.GetRoomByPoint(from, false) != R.game.world.GetRoomByPoint(to, false) || GetBlockerDoor())
      return false;

    Func<Vector3> diff = () => {
      foreach (var path in paths.Reverse()) {
        var points = path.corners;
        for (var i = points.Length - 1; i >= 0; i--) {
          if (points[i] != from)
            return from - points[i];
        }
      }
      return to - from;
    };
    var dif = diff();
    dif.y = 0;
    dif.Normalize();


    var partLength = navMeshSnotJumpLength;
    while (partLength > 0.0f) {
      jump = from + dif * partLength;
      // A zero direction leaves jump equal to from, and the search stops.
      if (jump == from)
        break;
      if (jump.IsOnNavMesh())
        return true;
      partLength -= navMeshSnotJumpLength / attempts;
    }
    return false;
  }

  /// <summary>
  /// Returns false only when no paths are queued. When the current segment is reached, a gap to the
  /// next segment's start is closed by moving the transform there before the next path is set.
  /// </summary>
  protected bool UpdatePaths() {
    if (paths.Count == 0)
      return false;

    if (IsTargetReached(false)) {
      var next = paths.Peek();
      var position = next.corners.First();
      if (Agent.pathEndPosition != position) {
        if (B.worldGeneration.Editor.logCharacterAgent) {
          var distance = (Agent.pathEndPosition - position).magnitude;
          LogModule<LogModuleConfigs.Global>.
            w("Hero {0} jumps from {1} to {2} (distance of jump is {3}, max is {4}).",
              Entity.name,
              transform.position,
              position,
              distance,
              navMeshSnotJumpLength);
        }
        transform.position = position;
      }
      SetAgentNextPath();
    }
    return true;
  }

  [Obsolete("HasPath works unstable because Unity NavMeshAgent is stupid.")]
  protected bool HasPath(Vector3 destination) {
    NavMeshPath path;
    return HasPath(destination, out path);
  }

  [Obsolete("HasPath works unstable because Unity NavMeshAgent is stupid.")]
  protected bool HasPath(Vector3 destination,
                         out NavMeshPath path) {
    path = new NavMeshPath();
    Agent.CalculatePath(destination, path);
    return path.status == NavMeshPathStatus.PathComplete;
  }

  /// <summary>
  /// A path counts as set if SetPath succeeds or the agent reports a partial path. Otherwise the
  /// agent is reset by toggling it, the path is tried once more, and then SetPathFallback is tried.
  /// </summary>
  protected void SetAgentNextPath() {
    var path = paths.Dequeue();
    var setted = Agent.SetPath(path);
    setted = setted ||
      Agent.pathStatus == NavMeshPathStatus.PathPartial;
    if (!setted) {
      // Could not set the path => reset NavMeshAgent
      Agent.enabled = false;
      Agent.enabled = true;

      setted = Agent.SetPath(path);
      if (!setted)
        setted = SetPathFallback();
    }
  }

  protected virtual bool SetPathFallback() { return false; }

  protected bool IsTargetHolder(
    ITaskHolder holder,
    IEnumerable<Balance.Task> target) {
    // Builds paths to each interaction point in a throwaway queue until one succeeds, so every
    // check costs path calculations.
    return HasTargetTasks(holder.Tasks, target) && holder.points.Any(point =>  PreparePaths(transform.position, point.transform.position, new Queue<NavMeshPath>(), maxAttemptsCount));
  }

  protected bool IsTargetAndCloserHolder(
    ITaskHolder holder,
    IEnumerable<Balance.Task> target, float distance) {
    // The distance test runs first so path building is skipped for far holders.
    return IsCloseEnough(holder, distance) &&
           IsTargetHolder(holder, target);
  }

  protected IEnumerable<ITaskHolder>
    SearchForTargetHolder(IEnumerable<Balance.Task> target) {
    // Where is lazy, so paths are calculated only as the result is enumerated.
    return SearchForHoldersInCurrentZone().Where(
      (prop) => IsTargetHolder(prop, target));
  }

  protected IEnumerable<ITaskHolder>
    SearchForTargetAndCloserHolder(IEnumerable<Balance.Task> target,
                                   float distance) {
    return SearchForHoldersInCurrentZone().Where(
      (prop) => IsTargetAndCloserHolder(prop, target, distance));
  }

  /// <summary>
  /// Squad heroes come first, then every prop in the current zone.
  /// </summary>
  private IEnumerable<ITaskHolder> SearchForHoldersInCurrentZone() {
    IEnumerable<ITaskHolder> characters = R.game.world.squad.HeroesAsHolders;
    return characters.Concat(R.game.world.CurrentZone.AllProps.Select(prop => prop as ITaskHolder));
  }

  #region ANABIOSIS
  /// <summary>
  /// Fuel is the character's remaining critical health, capped at CriticalHealth and burned at
  /// CriticalHealthConsumption.
  /// </summary>
  public class AnabiosisEntity : FuelEntity {
    [SerializeField]
    readonly CharacterEntity character;

    public AnabiosisEntity(CharacterEntity character) {
      this.character = character;
      StartFuel = character.Instance.CriticalHealth;
    }

    public override TaskIconTag IconTag {
      get {
        return character.Instance.AnabiosisTag;
      }
    }

    /// <summary>
    /// For example, CriticalHealth 10 and fuel 4 give 0.4.
    /// </summary>
    public override float NormalizeFuel {
      get { return fuel / character.Instance.CriticalHealth; }
    }

    public override float Consumption {
      get { return character.Instance.CriticalHealthConsumption; }
    }

    public override float Fuel {
      get { return fuel; }
      // The value is clamped to 0..CriticalHealth, so 12 becomes 10 and -1 becomes 0. Any
      // assignment after which IsOn is false triggers death.
      set {
        fuel = Mathf.Clamp(value, 0, character.Instance.CriticalHealth);
        if (!IsOn) {
          character.Instance.Animator.SetTrigger("death");
        }
      }
    }

    public override bool ShouldShowProgress() {
      return character.Instance.CurrentState == CharacterState.StateType.Anabiosis;
    }

    /// <summary>
    /// Always throws; this entity only tracks an existing character.
    /// </summary>
    public override GameObject CreateInstance() {
      throw new InvalidOperationException("Impossible to create character by AnabiosisEntity");
    }
  }

  public float CriticalHealth {
    get { return criticalHealth; }
  }

  /// <summary>
  /// For example, base 0.5 with a modifier of 2 gives 1. FreezeCriticalHealth makes it 0, which
  /// also stops CreateAnabiosis from creating a new entity.
  /// </summary>
  public float CriticalHealthConsumption {
    get {
      return !Entity.FreezeCriticalHealth
        ? criticalHealthConsumption * Entity.criticalHealthModifier
        : 0;
    }
  }

  public TaskIconTag AnabiosisTag {
    get { return anabiosisTag; }
  }

  /// <summary>
  /// Returns null once "death" is set and returns the existing entity if there is one. A new entity
  /// is created only when critical health, consumption and the tag are all set.
  /// </summary>
  public AnabiosisEntity CreateAnabiosis() {
    if (Animator.GetBool("death")) {
      return null;
    }

    if (Entity.AnabiosisEntity != null) {
      return Entity.AnabiosisEntity;
    }

    if (CriticalHealth > 0
        && CriticalHealthConsumption > 0
        && !string.IsNullOrEmpty(anabiosisTag)) {
      return new AnabiosisEntity(Entity);
    }

    return null;
  }
  #endregion
}
