/*
 * Shows a screen-space ring of task buttons, or a fuel progress button, above a task holder in the
 * scene, and drives the holder's highlight contour. Init stores the holder and its tasks, then
 * moves the resizer under the game panel's locators parent. The Work coroutine, started in
 * OnEnable, polls each frame and runs a cycle: fade in, keep the buttons or fuel bar current while
 * ShouldShow holds, then fade out and hide. A task list that arrives while the locator is hidden
 * is kept in newTasks and built on the next show. A static field picks the one visible locator
 * nearest the mouse, and that choice feeds the visibility test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Balance;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UniLinq;

public class TaskLocator : MonoBehaviour
{
    #region Serialized variables
    #pragma warning disable 649 // Field is never assigned to, and will always have its default value
    /// <summary>
    /// Seconds the active button takes to slide from its ring position to moveOffset, since its
    /// speed is moveDistance / moveTime.
    /// </summary>
    [SerializeField] float moveTime = 0.3333333f;
    /// <summary>
    /// Local position the active task button moves to once a hero is working on its task.
    /// </summary>
    [SerializeField] Vector2 moveOffset;
    [SerializeField] protected GameObject content;
    [SerializeField] protected RectTransform resizer;
    [SerializeField] protected GameObject progressContent;
    [SerializeField] bool showIgnoreLight;
    [SerializeField] float appearanceTime;
    #pragma warning restore 649 // Field is never assigned to, and will always have its default value
    #endregion


    #region Protected fields
    /// <summary>
    /// Task list waiting to be built while the locator is hidden; null when nothing is pending.
    /// </summary>
    protected List<TaskInstance> newTasks;
    protected ITaskHolder holder;
    protected IProps iprops;
    protected ContourHighlighter proxy;
    protected List<TaskLocatorButton> buttonTasks = new List<TaskLocatorButton>();
    #endregion


    #region Private fields
    /// <summary>
    /// A task queued by StartTask. It forces the locator to show, and Work clicks it and clears it
    /// on the next shown frame.
    /// </summary>
    KeyValuePair<TaskInstance, Hero>? taskToStart;

    /// <summary>
    /// Light request counter. It is passed as a bool to SetLightContour and ShouldShowButton, and
    /// it is built with SetLightContour as its callback.
    /// </summary>
    ZeroCounterTrigger lighting;
    Vector3 normalScale;

    Coroutine coroutine;

    /// <summary>
    /// Created lazily by ProgressButton. It is destroyed together with progressContent's children
    /// on each rebuild, after which Unity's null check makes the getter build a new one.
    /// </summary>
    TaskLocatorButton progressButton;
    TaskLocatorButton activeTaskButton;
    TaskLocatorRadialLayout layout;
    PropsLabel propsLabel;
    /// <summary>
    /// Fixed when a button becomes active, together with moveDistance, so the slide runs at a
    /// constant speed.
    /// </summary>
    Vector3 activeButtonTarget;
    float moveDistance;
    /// <summary>
    /// Base ring distance. ShowTaskIndicator resets the layout to it every frame before widening it
    /// for enlarged icons.
    /// </summary>
    float layoutDistance;
    bool isHighlighted;
    #endregion


    #region Properties
    public IEnumerable<TaskLocatorButton> TaskButtons
    {
        get { return buttonTasks; }
    }

    /// <summary>
    /// Null when the holder has no fuel entity. Otherwise it builds one button from the fuel
    /// holder's icon tag on first use, with no task attached.
    /// </summary>
    TaskLocatorButton ProgressButton
    {
        get
        {
            if (FuelHolder == null)
            {
                return null;
            }
            if (progressButton == null)
            {
                ResourceSettings.TaskIcon icon = B.res.GetTaskIconResource(FuelHolder.IconTag);
                TaskLocatorButton button = Instantiate(icon.animatedIcon ? B.gameSettings.resourcesSettings.prefabs.taskLocatorButtonAnimated.asset : B.gameSettings.resourcesSettings.prefabs.taskLocatorButton.asset);
                button.SetParent(progressContent);
                button.Ctor(icon, holder.points, null, false);
                progressButton = button;
            }
            return progressButton;
        }
    }

    /// <summary>
    /// The field is a Vector2, so the z of any value assigned here is dropped.
    /// </summary>
    public Vector3 MoveOffset
    {
        get { return moveOffset; }
        set { moveOffset = value; }
    }

    /// <summary>
    /// The task of the button whose hero is running it, or null when there is none.
    /// </summary>
    public Task ActiveTask
    {
        get { return activeTaskButton != null ? activeTaskButton.CurrentTask.task : null; }
    }

    /// <summary>
    /// Vector3.MoveTowards in ShowTaskIndicator lands exactly on the target, so this turns true
    /// when the slide ends.
    /// </summary>
    public bool IsActiveButtonOnPlace
    {
        get { return HasActiveTask && activeTaskButton.transform.localPosition == activeButtonTarget; }
    }

    public bool HasActiveTask { get { return activeTaskButton != null; } }
    #endregion


    /// <summary>
    /// While set, ShouldShowButton returns true, so the locator stays up without a hover or light.
    /// </summary>
    public bool ShouldShowAnyway { get; set; }
    /// <summary>
    /// Changing the value turns on the highlight contour and sets the see-through flag to match.
    /// Clearing it reapplies the light contour from the counter.
    /// </summary>
    public bool IsHighlighted
    {
        get { return isHighlighted; }
        protected set
        {
            if (isHighlighted != value)
            {
                isHighlighted = value;
                if (proxy != null)
                {
                    proxy.ContourOn(B.gameSettings.visual.selection.HighlightColor);
                }
                if (proxy != null)
                {
                    proxy.SetSeeThroughPermanentOn(value);
                }
                if (!value)
                {
                    SetLightContour(lighting);
                }
            }
        }
    }
    /// <summary>
    /// One raycast buffer shared by all locators; hits past 100 are dropped.
    /// </summary>
    static RaycastHit[] wallHits = new RaycastHit[100];
    /// <summary>
    /// Returns true without assigning a hero when the holder's object has an IntercomUI. Otherwise
    /// it builds pending tasks first, so a hidden locator can still take the hero.
    /// </summary>
    public bool SetCurrentHero(TaskInstance task, Hero hero)
    {
        if (holder.InstanceGameObject != null && holder.InstanceGameObject.GetComponentInChildren<IntercomUI>() != null)
        {
            return true;
        }
        RebuildTasks();
        TaskLocatorButton available = buttonTasks.SingleOrDefault(b => b.CurrentTask == task);
        bool canDo = available != null;
        if (canDo)
        {
            available.CurrentCharacter = hero;
        }
        
        return canDo;
    }

    /// <summary>
    /// Only the first request is kept until Work consumes it.
    /// </summary>
    public void StartTask(TaskInstance task, Hero hero)
    {
        if (!taskToStart.HasValue)
        {
            taskToStart = new KeyValuePair<TaskInstance, Hero>(task, hero);
        }
    }

    /// <summary>
    /// Tries the current buttons, then a rebuild from them that adds the queued task, then the
    /// pending list. It logs an error if the task is still not found.
    /// </summary>
    public void ClickButton(TaskInstance task, Hero hero)
    {
        // RebuildTasks(list) appends the queued task to the current button tasks, so a queued task
        // missing from the buttons gets one.
        if (taskToStart != null && !buttonTasks.Any(b => b.CurrentTask == task))
        {
            RebuildTasks(buttonTasks.Select(b => b.CurrentTask).ToList());
        }
        // A click while hidden applies the tasks stored meanwhile (a puzzle's result task).
        if (!buttonTasks.Any(b => b.CurrentTask == task))
        {
            RebuildTasks();
        }
        TaskLocatorButton buttonTask = buttonTasks.Find(b => b.CurrentTask == task);
        if (buttonTask == null)
        {
            LogModule<LogModuleConfigs.Global>.e("Button with requested task({0}) is not found!", task.task.name);
            return;
        }
        buttonTask.Click(hero);
    }

    public void Attach(GameObject obj)
    {
        obj.SetParent(resizer);
    }

    /// <summary>
    /// Tells whether the given holder can be seen from this locator's holder. Leaving the room
    /// rules it out, unless both holders are characters and this one's instance is an NPC.
    /// </summary>
    public bool IsVisible(ITaskHolder holder)
    {
        if (!(holder is CharacterEntity && this.holder is CharacterEntity && ((this.holder as CharacterEntity).Instance is NPC)))
        {
            if (!holder.IsInSameRoom(this.holder.room))
            {
                return false;
            }
        }
        // When a wall lies between the two collider positions, only a window prop on the same grid
        // cell as the nearest wall still counts as visible.
        WallTile wall = ClosestWallBetween(this.holder.ColliderPos, holder.ColliderPos);
        if (wall != null)
        {
            PropsEntity entity = holder as PropsEntity;
            return entity != null && entity.Props is Balance.WindowProps && B.ABC.ToGridInt(entity.ColliderPos) == B.ABC.ToGridInt(wall.transform.position);
        }
        return true;
    }

    WallTile ClosestWallBetween(Vector3 start, Vector3 end)
    {
        Debug.DrawLine(start, end, Color.red);
        // RaycastNonAlloc returns hits unsorted, so the loop keeps the nearest WallTile by hit
        // distance and ignores other colliders.
        int count = Physics.RaycastNonAlloc(start, (end - start).normalized, wallHits, (end - start).magnitude);
        WallTile result = null;
        float min = float.MaxValue;
        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = wallHits[i];
            WallTile wall = hit.transform.gameObject.GetComponent<WallTile>();
            if (wall != null && hit.distance < min)
            {
                min = hit.distance;
                result = wall;
            }
        }
        return result;
    }

    /// <summary>
    /// If the build is deferred, the list just stored in newTasks is built at once, so the buttons
    /// exist even while hidden.
    /// </summary>
    public void RebuildTasksAnyway(List<TaskInstance> tasks)
    {
        if (!RebuildTasks(tasks))
        {
            RebuildTasks();
        }
    }

    public void RebuildTasks()
    {
        if (newTasks == null)
        {
            return;
        }
        RebuildTasksInternal(newTasks);
        newTasks = null;

    }
    /// <summary>
    /// Returns false when the build is deferred. The caller's list may be changed in place and, if
    /// deferred, is kept by reference.
    /// </summary>
    public bool RebuildTasks(List<TaskInstance> tasks)
    {
        if (taskToStart.HasValue && !tasks.Contains(taskToStart.Value.Key))
        {
            tasks.Add(taskToStart.Value.Key);
        }
        // Hidden, or not due to show: keep the list for RebuildTasks() and refresh only the
        // contour, which depends on HasTasks.
        if (!resizer.gameObject.activeInHierarchy || !ShouldShowButton())
        {
            newTasks = tasks;
            SetLightContour(lighting);
            return false;
        }
        RebuildTasksInternal(tasks);
        return true;
    }

    /// <summary>
    /// Throws away every button and the progress button, then makes one button per task, skipping
    /// anomaly tasks. Each button gets the holder's points and its TaskInstance.
    /// </summary>
    void RebuildTasksInternal(List<TaskInstance> tasks)
    {
        if (propsLabel != null)
        {
            propsLabel.SetText(holder.labelName);
        }
        foreach (var b in buttonTasks)
        {
            Destroy(b.gameObject);
        }
        content.transform.DestroyAllChildren(false);
        if (progressContent != null)
        {
            progressContent.transform.DestroyAllChildren(false);
        }
        // A null list gives an empty locator with no buttons.
        tasks = tasks ?? new List<TaskInstance>();
        buttonTasks = new List<TaskLocatorButton>(tasks.Count);
        for (int i = 0; i < tasks.Count; i++)
        {
            TaskInstance task = tasks[i];
            if (task.task.AnomalyTask)
                continue;
            
            // Tasks with an animated icon texture use the animated button prefab.
            TaskLocatorButton button = Instantiate(task.AnimatedIcon != null
                ? B.gameSettings.resourcesSettings.prefabs.taskLocatorButtonAnimated.asset
                : B.gameSettings.resourcesSettings.prefabs.taskLocatorButton.asset);
            button.SetParent(content);
            button.transform.rotation = content.transform.parent.rotation;
            
            TaskLocatorButton.TaskIconInfo icon = new TaskLocatorButton.TaskIconInfo
            {
                texture = task.AnimatedIcon,
                icon = task.Icon,
                invertedIcon = task.InvertedIcon,
                disabledIcon = task.DisabledIcon,
                epicIcon = task.EpicIcon
            };
            
            button.Ctor(icon, holder.points, tasks[i], true);
            buttonTasks.Add(button);
        }
        SetLightContour(lighting);
    }

    public void AddLights()
    {
        lighting++;
    }

    /// <summary>
    /// Steps the counter once per unit, so each step goes through it. Example: delta -2 gives two
    /// decrements; 0 does nothing.
    /// </summary>
    public void AddLights(int delta)
    {
        if (delta > 0)
        {
            for (int i = 0; i < delta; i++)
            {
                lighting++;
            }
        }
        else
        {
            for (int i = 0; i < Mathf.Abs(delta); i++)
            {
                lighting--;
            }
        }
    }
    
    public void RemoveLights()
    {
        lighting--;
    }

    public void RefreshContour()
    {
        SetLightContour(lighting);
    }
    
    /// <summary>
    /// The counter must exist before RebuildTasks, which reads it. The proxy is set only
    /// afterwards, so the first build cannot change a contour.
    /// </summary>
    public void Init(ITaskHolder entity, List<TaskInstance> tasks, ObjectHighlight proxy, IProps ip)
    {
        holder = entity;
        iprops = ip;
        lighting = new ZeroCounterTrigger(SetLightContour);
        RebuildTasks(tasks);

        layout = GetComponentInChildren<TaskLocatorRadialLayout>(true);
        layoutDistance = layout.distance;
        // SetParent keeps world transforms, so the scale is saved here and written back after the
        // move to the locators parent.
        normalScale = resizer.transform.localScale;
        resizer.gameObject.SetActive(false);
        resizer.transform.SetParent(SceneObj<GamePanel>.SceneInstance.locatorsParent);
        resizer.transform.localScale = normalScale;
        resizer.transform.localRotation = Quaternion.identity;
        SetProxy(proxy);

        if (entity is PropsEntity)
        {
            propsLabel = Instantiate(B.res.prefabs.PropsLabelPrefab.asset);
            propsLabel.Ctor(entity.labelName, content.GetComponent<TaskLocatorRadialLayout>(), (entity as PropsEntity).Props.labelDirectionLeft, (entity as PropsEntity).Props.labelDirectionBottom);
            propsLabel.SetParent(resizer);
            propsLabel.transform.SetAsFirstSibling();
            propsLabel.SetActive(false);
            // Such props keep one permanent light request, so they glow whenever they have tasks.
            if ((entity as PropsEntity).Props.AlwaysHighlight)
            {
                AddLights();
            }
        }
    }

    public void SetProxy(ObjectHighlight proxy = null)
    {
        this.proxy = proxy as ContourHighlighter;        
    }
    
    void OnEnable()
    {
        coroutine = StartCoroutine(Work());
    }
    
    /// <summary>
    /// The resizer no longer sits under this object, so it must be hidden here by hand. The
    /// mouse-over slot and highlight are released too.
    /// </summary>
    void OnDisable()
    {
        if (bestMouseOverLocator == this)
        {
            bestMouseOverLocator = null;
        }
        if (resizer != null)
        {
            resizer.gameObject.SetActive(false);
        }
        IsHighlighted = false;
    }

    /// <summary>
    /// The resizer was moved out of this hierarchy, so it is not destroyed with it.
    /// </summary>
    void OnDestroy()
    {
        if (resizer != null)
        {
            Destroy(resizer.gameObject);
        }
        buttonTasks.Clear();
    }
    
    /// <summary>
    /// Besides answering, this refreshes activeTaskButton to the first button that has a hero and a
    /// task lifetime above zero.
    /// </summary>
    protected bool ShouldShowButton()
    {
        if (taskToStart.HasValue || ShouldShowAnyway)
        {
            return true;
        }
        if (!HasTasks())
        {
            return false;
        }
        TaskLocatorButton lastTask = activeTaskButton;
        activeTaskButton = buttonTasks.Find(x => x.CurrentCharacter != null && x.CurrentTask.lifeTime.time > 0);
        // When an active button first appears, its locator is drawn on top, and the slide distance
        // is fixed from where the button stands now.
        if (lastTask == null && activeTaskButton != null)
        {
            resizer.transform.SetAsLastSibling();
            activeButtonTarget = MoveOffset;
            moveDistance = (activeTaskButton.transform.localPosition - activeButtonTarget).magnitude;
        }
        // An active task shows it anyway. Otherwise all must hold: a character is selected, the
        // scheduler runs or a zone change is pending, there is light or showIgnoreLight, and the
        // mouse is on the prop or, once shown and highlighted, on this ring.
        return activeTaskButton != null || (SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter != null && (!R.game.scheduler.IsStopped() || SceneObj<GamePanel>.SceneInstance.NextZoneTransition) && ((bool)lighting || showIgnoreLight) && ((proxy != null && proxy.IsMouseOver) || (IsHighlighted && IsMouseOver())));
    }

    /// <summary>
    /// Counts pending tasks too, so a hidden locator still reports tasks and keeps its contour.
    /// </summary>
    public bool HasTasks()
    {
        return buttonTasks.Count != 0 || (newTasks != null && newTasks.Count != 0);
    }

    public void UpdateLight()
    {
        SetLightContour(lighting);
    }

    /// <summary>
    /// Only while not highlighted and with a proxy. Priority order: no tasks means off, then target
    /// contour, then glow if lit, else off.
    /// </summary>
    void SetLightContour(bool light)
    {
        if (!IsHighlighted && proxy != null)
        {
            if (!HasTasks())
            {
                proxy.ContourOff();
            }
            else if (holder.IsTarget)
            {
                proxy.ContourOn(B.gameSettings.visual.selection.TargetPropContour);
            }
            else if (light)
            {
                proxy.ContourOn(B.gameSettings.visual.selection.LightGlow);
            }
            else
            {
                proxy.ContourOff();
            }
        }
    }

    /// <summary>
    /// Uses the explicit collider, then the proxy's collider, then the parent's position; a
    /// collider gives its bounds centre.
    /// </summary>
    public Vector3 GetTaskPosition()
    {
        Collider propCollider = positionCollider;
        if (propCollider == null && proxy != null)
        {
            propCollider = proxy.GetComponent<Collider>();
        }
        return propCollider != null ? propCollider.bounds.center : transform.parent.position;
    }

    protected void SetPosition()
    {
        resizer.transform.position = Camera.main.WorldToScreenPoint(GetTaskPosition());
    }

    bool ShouldShow()
    {
        return ShouldShowButton() || ShouldShowFuel();
    }
    
    bool ShouldShowFuel()
    {
        return FuelHolder != null && FuelHolder.ShouldShowProgress();
    }

    /// <summary>
    /// For a character this is its anabiosis entity. For any other holder it is the holder itself,
    /// or null if the holder is not a FuelEntity.
    /// </summary>
    public FuelEntity FuelHolder
    {
        get
        {
            if (holder is CharacterEntity)
            {
                return (holder as CharacterEntity).AnabiosisEntity;
            }
            return holder as FuelEntity;
        }
    }

    public bool IsLight
    {
        get { return lighting; }
    }

    /// <summary>
    /// Shared by all locators: the one shown locator nearest the mouse and its distance in layout
    /// space.
    /// </summary>
    static float bestMouseOverDistance;
    static TaskLocator bestMouseOverLocator;
    
    public Collider positionCollider;

    public bool IsMouseOver()
    {
        return bestMouseOverLocator == this;
    }
    
    /// <summary>
    /// Settles mouse-over ownership over successive frames. The mouse goes into the ring's local
    /// space, and the ring counts as hovered within its radius plus half its spacing.
    /// </summary>
    void Update()
    {
        if (resizer.gameObject.activeInHierarchy && layout != null)
        {
            float screenRadius = layout.Radius + layout.distance/2;
            RectTransform rect = layout.gameObject.transform as RectTransform;

            Vector3 delta = rect.InverseTransformPoint(Input.mousePosition);
            delta.z = 0;
            float distanceFromButtonCenter = delta.magnitude;

            if (bestMouseOverLocator != this)
            {
                if (distanceFromButtonCenter < screenRadius)
                {
                    // Another locator takes over only when closer. Example: owner at 30, this at
                    // 20, limit 50, so this one takes over.
                    if (bestMouseOverLocator == null || distanceFromButtonCenter < bestMouseOverDistance)
                    {
                        bestMouseOverLocator = this;
                        bestMouseOverDistance = distanceFromButtonCenter;
                    }
                }
            }
            else if (distanceFromButtonCenter >= screenRadius)
            {
                bestMouseOverLocator = null;
            }
            else
            {
                // The owner refreshes its distance each frame so rivals compare against its
                // current value.
                bestMouseOverDistance = distanceFromButtonCenter;
            }
        }
        else if (bestMouseOverLocator == this)
        {
            // A hidden locator cannot keep ownership.
            bestMouseOverLocator = null;
        }
    }

    /// <summary>
    /// Keeps the ring on the holder's screen point while it is shown.
    /// </summary>
    void LateUpdate()
    {
        if (resizer.gameObject.activeInHierarchy)
        {
            SetPosition();
        }
    }

    /// <summary>
    /// Starts fully transparent with every button off; Work then enables the visible ones, which
    /// fade in one by one.
    /// </summary>
    void Appear()
    {
        IsHighlighted = true;
        resizer.gameObject.SetActive(true);
        resizer.gameObject.DOFade(0, 0);
        buttonTasks.ForEach(button => EnableButton(button, false));
    }

    /// <summary>
    /// Only enabling fades the button in; disabling hides it at once.
    /// </summary>
    void EnableButton(TaskLocatorButton button, bool enable)
    {
        button.SetActive(enable);
        button.Enable = enable;
        if (enable)
        {
            button.gameObject.DOFade(1f, B.gameSettings.visual.taskLocators.fadeInTime);
        }
    }

    /// <summary>
    /// Swaps the task ring for the progress button, fills its slider with the normalised fuel and
    /// marks whether the holder works. The button is raised only for characters.
    /// </summary>
    void ShowFuelIndicator()
    {
        float value = FuelHolder.NormalizeFuel;
        progressContent.SetActive(true);
        content.SetActive(false);
        ProgressButton.UpdateSlider(value);
        ProgressButton.UpdateButton(null, FuelHolder.IsWorking());

        if (propsLabel != null)
        {
            propsLabel.SetActive(false);
        }
        
        if (ProgressButton.Animator.isInitialized)
        {
            ProgressButton.MoveUp(holder is CharacterEntity);
        }
    }

    /// <summary>
    /// Runs each shown frame and shows only buttons that want to be seen.
    /// </summary>
    void ShowTaskIndicator()
    {
        progressContent.SetActive(false);
        content.SetActive(true);
        bool unknowEquipExist = false;
        // The radial layout is switched off while a task is active, so it does not undo the active
        // button's slide.
        layout.enabled = activeTaskButton == null;
        layout.distance = layoutDistance;
        foreach (var button in buttonTasks)
        {
            bool unknownEquipRequire = button.UnknownEquipmentRequire;
            // Only the first button needing unknown equipment is shown. Example: A and B both need
            // it, C does not, so A and C show and B hides.
            if (!button.ShouldShow() || (unknowEquipExist && unknownEquipRequire))
            {
                button.SetActive(false);
                continue;
            }
            button.SetActive(true);
            if (button.CurrentTask.task.IconScale > 1)
            {
                // Any icon scaled above 1 widens the ring by the largest scale and is moved to be
                // drawn first.
                layout.distance = Mathf.Max(layout.distance, layoutDistance * button.CurrentTask.task.IconScale);
                button.gameObject.transform.SetAsFirstSibling();
            }
            unknowEquipExist |= unknownEquipRequire;
            if (layout.enabled)
            {
                // In ring mode a button is emphasised when the locator is highlighted and either
                // hovered or the button has a hero.
                button.UpdateTask(IsHighlighted && ((proxy != null && proxy.IsMouseOver) || IsMouseOver() || button.CurrentCharacter != null));
            }
            else
            {
                button.UpdateTask(activeTaskButton == button);
                if (activeTaskButton == button && button.Animator.isInitialized)
                {
                    // Speed moveDistance / moveTime. Example: 60 units at 0.3333 s is about 180
                    // units per second, so the button arrives after moveTime.
                    button.transform.localPosition = Vector3.MoveTowards(button.transform.localPosition, activeButtonTarget, moveDistance / moveTime * Time.deltaTime);
                }
            }
            // The active button shows its own hero; every other button shows the currently
            // selected character.
            button.UpdateButton(activeTaskButton == button ? button.CurrentCharacter : SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter);
            if (button.Animator.isInitialized)
            {
                button.MoveUp(button == activeTaskButton);
            }
        }
        
        if (propsLabel != null)
        {
            propsLabel.SetActive(true);
        }
    }

    /// <summary>
    /// Waits a fixed delay plus a random share of randomAppearDelay, from 0 to the full value.
    /// </summary>
    IEnumerator WaitForButtonAppearance()
    {
        yield return new WaitForSeconds(B.gameSettings.visual.taskLocators.constAppearDelay + UnityEngine.Random.value*B.gameSettings.visual.taskLocators.randomAppearDelay);
    }

    /// <summary>
    /// Lowers every initialised button, then waits frame by frame until all report returned; with
    /// no buttons it ends at once.
    /// </summary>
    IEnumerator WaitForActiveButtonReturns()
    {
        foreach (var button in buttonTasks)
        {
            if (button.Animator.isInitialized)
            {
                button.MoveUp(false);
            }
        }
        while (!AreAllButtonsReturned())
        {
            yield return null;
        }
    }

    bool AreAllButtonsReturned()
    {
        bool result = true;
        // Stops at the first button not yet returned; an empty list gives true.
        for (int i = 0; i < buttonTasks.Count && result; result &= buttonTasks[i].IsReturned(), i++)
        {}
        return result;
    }

    /// <summary>
    /// Runs for the locator's lifetime: poll, appear, update while shown, then fade out. ShouldShow
    /// is not checked again until the fade-out has finished.
    /// </summary>
    IEnumerator Work()
    {
        while (true)
        {
            yield return null;
            
            if (!ShouldShow())
            {
                continue;
            }
            // Builds pending tasks only for the task ring, not while fuel is shown.
            if (ShouldShowButton() && !ShouldShowFuel())
            {
                RebuildTasks();
            }
            // Nothing to show yet, so poll again next frame.
            if (buttonTasks.Count == 0 && !ShouldShowFuel())
            {
                continue;
            }
            Appear();
            // One frame passes before buttons are enabled, so the ring is active and laid out
            // first.
            yield return null;
            bool unknowEquipExist = false;
            for (int i = 0; i < buttonTasks.Count; i++)
            {
                if (!buttonTasks[i].ShouldShow())
                {
                    continue;
                }
                bool unknownEquipRequire = buttonTasks[i].UnknownEquipmentRequire;
                bool known = !unknowEquipExist || !unknownEquipRequire;
                unknowEquipExist |= unknownEquipRequire;
                // While a task is active, only its button is enabled.
                if (activeTaskButton == null || activeTaskButton == buttonTasks[i])
                {
                    EnableButton(buttonTasks[i], known);
                }
            }
            bool enableFuel = true;
            while (ShouldShow())
            {
                bool taskIndicator = ShouldShowButton();
                if (taskIndicator)
                {
                    // A queued start is clicked once and cleared, which lets StartTask queue
                    // again.
                    if (taskToStart.HasValue)
                    {
                        ClickButton(taskToStart.Value.Key, taskToStart.Value.Value);
                        taskToStart = null;
                    }
                    RebuildTasks();
                    ShowTaskIndicator();
                }
                else
                {
                    // In fuel mode the raised task buttons are brought down before the progress
                    // button takes their place.
                    yield return WaitForActiveButtonReturns();
                }
                if (!taskIndicator && ShouldShowFuel())
                {
                    ShowFuelIndicator();
                    // On the first fuel frame of each showing, the progress button is switched off
                    // and on once, which runs its disable and enable callbacks again.
                    if (enableFuel)
                    {
                        enableFuel = false;
                        ProgressButton.gameObject.SetActive(false);
                        ProgressButton.gameObject.SetActive(true);
                    }
                }
                yield return null;
            }
            yield return WaitForActiveButtonReturns();
            IsHighlighted = false;
            resizer.gameObject.DOFade(0, B.gameSettings.visual.taskLocators.fadeOutTime);
            // Waits out the fade before deactivating, so the ring does not vanish partway.
            yield return new WaitForSeconds(B.gameSettings.visual.taskLocators.fadeOutTime);
            resizer.gameObject.SetActive(false);
            if (propsLabel != null)
            {
                propsLabel.SetActive(false);
            }
        }
    }
}
