/*
 * Runs a keypad prop. It builds a grid of task buttons on the game panel, keeps the grid over the
 * prop's locator in screen space, and swaps between the grid and the locator as the pointer or a
 * hero engages. Each finished key task adds a digit to the entered code. Once as many digits as
 * the password holds are entered, the pressed keys blink red or green and the matching completion
 * task is clicked for the hero. The code is cleared after the hero's task ends.
 */
using Balance;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class IntercomUI : PropsInterfaceUI
{
    [SerializeField]
    private Task buttonPressed;
    [SerializeField]
    private Vector3 offset;

    private GridLayoutGroup buttonsParent;
    /// <summary>
    /// Set while BlinkButtons runs; while it is non-null, Update neither refreshes the keys nor
    /// hides the grid.
    /// </summary>
    private Coroutine coroutine;
    private TaskButton[] buttons;
    private ObjectHighlight highlight;
    private Vector3 worldPos;
    /// <summary>
    /// Index of the last key whose task matched the hero's potential task. The completion callback
    /// reads this field when the hero finishes, not an index captured at click time.
    /// </summary>
    private int completedButton;

    protected sealed override void Awake()
    {
        base.Awake();

        // Create buttons.
        buttonsParent = Instantiate(B.res.windows.IntercomButtons.asset);
        // SetParent keeps the world transform and so rescales the grid; the prefab's own local
        // scale is saved here and restored after reparenting.
        var scale = buttonsParent.transform.localScale;
        buttonsParent.transform.SetParent(GamePanel.SceneInstance.locatorsParent);
        buttonsParent.transform.localScale = scale;
        buttonsParent.transform.localRotation = Quaternion.identity;
        buttons = buttonsParent.GetComponentsInChildren<TaskButton>(true);
        // Sorting by sibling index makes the array index follow the grid order, and
        // OnButtonPressed turns that index into the digit index + 1.
        Array.Sort(buttons, (x, y) => x.transform.GetSiblingIndex().CompareTo(y.transform.GetSiblingIndex()));
        for (var n = 0; n < buttons.Length; n++)
        {
            var button = buttons[n];
            // Per-iteration copy of the loop index, so each click handler keeps its own key
            // number.
            var number = n;
            button.UpdateSlider(0);
            // Every RectTransform under the key, including its own, takes the grid's cell size.
            button.GetComponentsInChildren<RectTransform>(true).ForEach(image => image.sizeDelta = buttonsParent.cellSize);
            button.OnClick.RemoveAllListeners();
            button.OnClick.AddListener(() =>
            {
                button.Click();
                if (CharacterMoveController.SceneInstance.CurrentCharacter == null) return;
                var curHero = CharacterMoveController.SceneInstance.CurrentCharacter.Entity;
				// A digit is entered only when the clicked key's task is the one the hero is about
				// to perform, and only once that task completes.
				if (curHero.PotentialTask == button.CurrentTask)
                {
                    completedButton = number;
                    button.CurrentTask.OnCompleteAction = () =>
                    {
                        OnButtonPressed(completedButton, curHero);
                        button.UpdateSlider(0);
                    };
                }
            });
		}

        // Start with the grid hidden and the locator shown.
        OnMouseExit();
    }

    private IEnumerator Start()
    {
        // SetTask needs the locator's task position, so wait until the prop has a locator.
        yield return new WaitWhile(() => props.Locator == null);
        // All keys share one task instance, so the first key stands for all of them; the array
        // must not be empty.
        if (buttons[0].CurrentTask == null)
        {
            SetTask();
        }
    }

    private void SetTask()
    {
        // Cached once; Update projects this point to the screen every frame.
        worldPos = props.Locator.GetTaskPosition();
        highlight = props.GetComponentInChildren<ObjectHighlight>();
        var instance = new TaskInstance(buttonPressed, props.Holder);
        foreach (var button in buttons)
        {
            button.CurrentTask = instance;
            button.Points = props.Holder.points;
		}
    }

    /// <summary>
    /// Places the grid each frame. While the grid is visible and no blink runs, it refreshes the
    /// keys and hides the grid once the pointer leaves and no hero is at a key. While hidden, it
    /// shows the grid when a hero is at a key or the highlighted locator is under the pointer.
    /// </summary>
    private void Update()
    {
        // A zone's visit shows the prop for a frame before its room opens, which stops Start's
        // wait; the keys get their task once the room has opened.
        if (buttons[0].CurrentTask == null && props.Locator != null)
        {
            SetTask();
        }

        // Set correct position.
        buttonsParent.transform.position = Camera.main.WorldToScreenPoint(worldPos) + offset;

        // Check cliker on intercom.
        var anyHeroClick = buttons.Any(button => button.CurrentCharacter != null);

        // Check active state.
        if (buttonsParent.isActiveAndEnabled)
        {
            // Check mouse position.
            var referenceResolution = GamePanel.SceneInstance.GetComponent<CanvasScaler>().referenceResolution;
            // Hit test. Half the grid size over the reference resolution gives half extents as
            // screen fractions, e.g. a 300×200 grid at 1920×1080 gives about 0.078 × 0.093. The
            // pointer's offset from the grid position is converted to viewport units and must fall
            // within both extents.
            var buttonSize = ((RectTransform)buttonsParent.transform).sizeDelta / 2f;
            buttonSize.x = buttonSize.x / referenceResolution.x;
            buttonSize.y = buttonSize.y / referenceResolution.y;
            var mousePos = InputController.MouseScreenPos;
            var viewportPos = Camera.main.ScreenToViewportPoint(mousePos - buttonsParent.transform.position);
            var mouseInside = Mathf.Abs(viewportPos.x) <= buttonSize.x && Mathf.Abs(viewportPos.y) <= buttonSize.y;

            if (coroutine == null)
            {
                // Keys whose Pressed child is active stay disabled, so a digit cannot be entered
                // twice from one key.
                buttons.ForEach(button =>
                    button.UpdateTask(showLightCondition: true, enable: !button.transform.FindChild("Pressed").gameObject.activeInHierarchy));

                // Hide buttons.
                if (!mouseInside && !anyHeroClick)
                {
                    OnMouseExit();
                }
            }
        }
        else
        {
            // Check highlight state.
            var highlighted = props.Locator != null && props.Locator.IsHighlighted
                && (highlight != null && highlight.IsMouseOver || props.Locator.IsMouseOver());

            // Show buttons.
            if (anyHeroClick || highlighted)
            {
                OnMouseEnter();

                // Move props locator under first button.
                if (props.Locator != null)
                {
                    SetPosition();
                }
            }
        }
    }

    /// <summary>
    /// Unlike Update, which uses the cached worldPos, this reads the locator's current task
    /// position.
    /// </summary>
    private void SetPosition()
    {
        var position = props.Locator.GetTaskPosition();
        buttonsParent.transform.position = Camera.main.WorldToScreenPoint(position) + offset;
    }

    private void OnDisable()
    {
        OnMouseExit();
    }

    private void OnMouseEnter()
    {
        if (props.Locator != null)
        {
            // The locator is hidden while the grid replaces it.
            props.Locator.SetActive(false);
            SetPosition();
        }

        buttonsParent.SetActive(true);
        // Last sibling draws the grid above the other panel children.
        buttonsParent.transform.SetAsLastSibling();
    }

    private void OnMouseExit()
    {
        // props can still be unset when Awake calls this, hence the null check.
        if (props != null && props.Locator != null)
        {
            props.Locator.SetActive(true);
        }

        buttonsParent.SetActive(false);
    }

    /// <summary>
    /// Waits until the hero can move and is in a looping animation, then clicks the matching
    /// completion task if the prop has one. Every key is disabled while the entered keys blink.
    /// After the hero's task ends, the keys are re-enabled and the entry is cleared. The buttons
    /// parameter holds only the pressed keys; this.buttons is the whole keypad.
    /// </summary>
    private IEnumerator BlinkButtons(bool rightPassword, IEnumerable<TaskButton> buttons, Hero hero)
    {
        yield return new WaitUntil(() => hero.CanMove && hero.Animator.GetCurrentAnimatorStateInfo(0).loop);
        // A StatePropEntity keeps its tasks per state, so the current state's list is searched.
        var tasks = props.Holder is StatePropEntity ? (props.Holder as StatePropEntity).CurrentState.TaskInstances : props.Holder.Tasks;
        // Finds an existing task instance. If none matches, nothing is clicked, but the keys still
        // blink.
        var task = tasks.Find(t => t.task == (!rightPassword ? failureCompletion : successCompletion));
        if (task != null)
        {
            props.Locator.ClickButton(task, hero);
        }

        var buttonsToBlink = new List<GameObject>();
        this.buttons.ForEach(button => button.Enable = false);
        foreach (var button in buttons)
        {
            // Child named Red for a wrong code, Green for a right one.
            var redButton = button.transform.FindChild(!rightPassword ? "Red" : "Green");
            redButton.SetActive(true);
            buttonsToBlink.Add(redButton.gameObject);
        }

        var blinkTimes = B.gameSettings.visual.PropsUISettings.blinkTimes;
        var blinkDuration = B.gameSettings.visual.PropsUISettings.blinkDuration;
        var blinkMinValue = B.gameSettings.visual.PropsUISettings.blinkMinValue;
        var blink = GamePanel.SceneInstance.StartBlinking(buttonsToBlink, blinkTimes, blinkDuration, blinkMinValue);
        yield return blink;
        GamePanel.SceneInstance.StopBlinking(blink);

        // Coroutine and key state are restored only after the hero has finished the completion
        // task.
        yield return new WaitUntil(() => hero.Entity.ActiveTask == null);
        coroutine = null;
        this.buttons.ForEach(button => button.Enable = true);
        ClearPassword();
    }

    protected override string GeneratePassword()
    {
        // Joins the partWord of every PaperPartItem found in the loot of the props in this prop's
        // zone, ordered by partIndex. For example, parts indexed 2 with "7" and 1 with "4" give
        // "47".
        var zone = R.game.world.ZoneEntities.Find(entity => entity.AllProps.Contains((PropsEntity)props.Holder));
        var paperParts = zone.AllProps.SelectMany(prop => prop.LootItemInstances(true))
            .Where(loot => loot.item is PaperPartItem)
            .Select(loot => loot.item as PaperPartItem)
            .OrderBy(paper => paper.partIndex);

        var password = new StringBuilder();
        foreach (var paper in paperParts)
        {
            password.Append(paper.partWord);
        }

        return password.ToString();
    }

    public override void OnButtonPressed(int number, CharacterEntity hero = null)
    {
        // Key index 2 appends "3": the int sum is formed before string concatenation.
        pressedPassword += number + 1;
        buttons[number].transform.FindChild("Pressed").SetActive(true);

        // Only the count is checked; a wrong code is judged once as many digits as the password
        // has are entered.
        if (pressedPassword.Length == Password.Length)
        {
            // Pressed keys must be collected before the next line switches off every key's
            // children, including Pressed.
            var pressedButtons = buttons.Where(button => button.transform.FindChild("Pressed").gameObject.activeInHierarchy).ToList();
            buttons.ForEach(button => button.transform.SetActiveChildren(false));
            coroutine = StartCoroutine(BlinkButtons(pressedPassword == Password, pressedButtons, (Hero)hero.Instance));
        }
    }

    /// <summary>
    /// Switches off all children of every key, which removes the Pressed, Red and Green marks.
    /// </summary>
    private void ClearPassword()
    {
        pressedPassword = String.Empty;
        foreach (var button in buttons)
        {
            for (var i = 0; i < button.transform.childCount; i++)
            {
                button.transform.GetChild(i).SetActive(false);
            }
        }
    }
}
