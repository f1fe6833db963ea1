/*
 * Drives one task's button: it stores the interaction points a hero may walk to, enables or
 * disables the button, shows the remaining time of the task on a slider and handles clicks. Awake
 * makes the button answer both left and right clicks. The Points setter reads CurrentTask, so
 * CurrentTask should be set before Points is assigned. On a click the hero is checked against a
 * fixed series of conditions, and only if all pass is it sent to the nearest of the stored points
 * with the task marked as its potential task.
 */
using System;
using FullInspector;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UniLinq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TaskButton : MonoBehaviour {

    [SerializeField] protected Button button;
    [SerializeField] private Slider slider;

    private float clickTime;

    /// <summary>
    /// Holds a deferred query over the assigned sequence, so it is re-run each time it is
    /// enumerated, including during Click.
    /// </summary>
    protected IEnumerable<InteractionPoint> points;

    public IEnumerable<InteractionPoint> Points {
        set {
            // Points that carry a task list are kept only if that list contains the current task;
            // if none match, it falls back to the points that carry no list. For example, with A
            // limited to t1 and B unrestricted, task t1 gives {A} and task t2 gives {B}.
            var toCheck = value.Where(point => point.OnlyForTasks != null && point.OnlyForTasks.Length > 0);
            points = toCheck.Where(point => point.OnlyForTasks.Contains(CurrentTask.task));
            if (!points.Any()) {
                points = value.Except(toCheck);
            }
        }
    }

    public bool Enable {
        get { return button.interactable; }
        set {
            // Turning off the graphic's raycast target as well lets a disabled button stop
            // catching pointer events.
            button.interactable = value;
            if (button.targetGraphic != null) {
                button.targetGraphic.raycastTarget = value;
            }
        }
    }

    public Hero CurrentCharacter {
        get;
        set;
    }

    public TaskInstance CurrentTask {
        get;
        set;
    }

    public Button.ButtonClickedEvent OnClick {
        get { return button.onClick; }
    }

    private void Awake() {
        // The cast throws if the serialized button is not a CustomButton.
        SetClickButtons((CustomButton)button);
        OnAwake();
    }

    protected virtual void OnAwake() { }

    protected void SetClickButtons(CustomButton customButton) {
        customButton.clickButtonsType = new List<PointerEventData.InputButton>() { 
            PointerEventData.InputButton.Left,
            PointerEventData.InputButton.Right,
        };
    }

    public void UpdateTask(bool showLightCondition = true, bool enable = true) {
        if (CurrentTask == null) {
            return;
        }
        Enable = enable;
        gameObject.SetActive(showLightCondition);
        UpdateSlider();
    }

    public void UpdateSlider(float value) {
        if (slider != null) {
            slider.value = value;
        }
    }

    private void UpdateSlider() {
        if (CurrentCharacter == null) {
            UpdateSlider(0);
            return;
        }
        // If the character has moved to another task or has none, the link is dropped, so later
        // refreshes show 0 until a new character is assigned.
        var activeTask = CurrentCharacter.Entity.ActiveTask;
        if (activeTask == null || activeTask != CurrentTask) {
            CurrentCharacter = null;
            UpdateSlider(0);
            return;
        }
        // The slider shows the fraction of time left, e.g. 30 of 120 seconds gives 0.25. For an
        // infinite task the slider is left as it was.
        if (!activeTask.lifeTime.Infinite) {
            UpdateSlider((float)(activeTask.lifeTime.remainTime / activeTask.lifeTime.time));
        }
    }

    public void Click(Hero hero = null, bool checkSamePos = false) {
        if (InputController.Instance != null) {
            if (checkSamePos && !InputController.Instance.IsCameraOnSamePos) {
                return;
            }
        }
        hero = hero ?? CharacterMoveController.SceneInstance.CurrentCharacter;
        if (hero == null) {
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantDoTaskClick);
            return;
        }
        bool isCurrentHero = hero.Entity.PotentialTask == CurrentTask;
        // clickTime starts at 0 and is updated on every click, including clicks that are rejected
        // below. A second click within the window on the task the hero already targets is ignored.
        bool isDoubleClick = InputController.Instance != null && Time.time - clickTime < InputController.Instance.timeToCheckDoubleClick;
        clickTime = Time.time;
        if (isDoubleClick) {
            if (isCurrentHero) {
                return;
            }
        }

        if (hero.Entity.ActiveTask != null) {
            // Clicking the task the hero is already doing cancels it, unless the hero is in the
            // middle of a decision.
            if (hero.Entity.ActiveTask == CurrentTask && hero.MakingDecision == null) {
                SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.doTaskClick);
                hero.Entity.CancelTask(false);
            } else {
                GlobalTextTooltip.Show(LC.T("hero_busy_description"));
                SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantDoTaskClick);
            }
            return;
        }

        InputController.IsManualControl = false;
        if (points == null || !points.Any()) {
            LogModule<LogModuleConfigs.Global>.e("Task is not reachable!");
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantDoTaskClick);
            return;
        }

        // The tooltip is skipped when this hero already targets the task, but the failure sound
        // still plays.
        if (CurrentTask.IsInProgress) {
            if (!isCurrentHero) {
                GlobalTextTooltip.Show(LC.T("task_in_progress_message"));
            }
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantDoTaskClick);
            return;
        }

        if (CurrentTask.IsTaskHolderBlocked && CurrentTask.TaskHolder != hero.Entity) {
            GlobalTextTooltip.Show(LC.T("task_is_blocked"));
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantDoTaskClick);
            return;
        }

        if (hero == null || !CurrentTask.CanStart(hero.Entity)) {
            GamePanelLog.Print(CurrentTask.GetConditionsMessage(hero.Entity), true);
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantDoTaskClick);
            return;
        }
        // The hero moves only after all checks pass, and the potential task is recorded after the
        // move is ordered.
        CharacterMoveController.SceneInstance.SortAndMoveToNearestPoints(points, CurrentTask, hero);
        hero.Entity.PotentialTask = CurrentTask;
        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.doTaskClick);
    }

}
