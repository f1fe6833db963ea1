/*
 * Base quick-time-event dialog. Ctor stores the QTE, the character, the default action and an
 * optional companion dialog, closes other heroes' pending decision windows, wires both buttons
 * from the QTE's button definitions, optionally locks input, and finally calls the OnInitialize
 * hook. A button press completes the character's decision and hands the button's action to the
 * entity. Dtor releases the input lock at most once and destroys the window, while OnDisable and
 * OnDestroy hide or destroy the companion dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Balance;

public class QTEDialogWindow : DialogTooltip
{
    public QTE CurrentQTE { get; private set; }
    public ComplexAction DefaultAction { get; private set; }

    [SerializeField]
    protected Button yesButton;
    [SerializeField]
    protected Button noButton;

    protected Character character;

    private DialogTooltip interfaceDialog;

    private bool disabled;

    protected override int MaxTextLength
    {
        get
        {
            // The base window never wraps in practice; subclasses override this limit.
            return Int32.MaxValue;
        }
    }

    public void Ctor(QTE qte, Character character, IEnumerable<ICharacterModifyAction> defaultAction, DialogTooltip interfaceDialog = null)
    {
        // Both overloads wrap the default action into a ComplexAction and defer to the main Ctor.
        Ctor(qte, character, new ComplexAction(defaultAction), interfaceDialog);
    }

    public void Ctor(QTE qte, Character character, ICharacterModifyAction defaultAction, DialogTooltip interfaceDialog = null)
    {
        Ctor(qte, character, new ComplexAction(defaultAction), interfaceDialog);
    }

    public void Ctor(QTE qte, Character character, ComplexAction defaultAction, DialogTooltip interfaceDialog = null)
    {
        CurrentQTE = qte;

        foreach (CharacterEntity entity in R.game.world.squad.Heroes)
        {
            QTEDialogWindow qteWindow = entity.Instance != null ? entity.Instance.MakingDecision : null;

            // Another hero's open window is closed when the QTE sets hideOtherQTE, or when neither
            // window is a coin window. So with hideOtherQTE false, a coin window and a regular
            // window can stay open side by side.
            if (qteWindow != null && (CurrentQTE.hideOtherQTE || !(this is QTECoinWindow || qteWindow is QTECoinWindow)))
            {
                entity.Instance.StopMoving();

                if (qteWindow != null)
                {
                    qteWindow.Dtor();
                }
            }
        }

        this.character = character;
        DefaultAction = defaultAction;
        this.interfaceDialog = interfaceDialog;

        // The buttons are wired before OnInitialize, so subclass hooks run with character,
        // CurrentQTE and the listeners already set.
        CtorButton(qte.YesButton, yesButton);
        CtorButton(qte.NoButton, noButton);

        if (CurrentQTE.LockInput)
        {
            LockInput();
            InputController.CenterCameraOnCharacter(character);
        }

        OnInitialize();
    }

    protected override void SetPosition()
    {
        if (CurrentQTE.ShowQTEInScreenCenter)
        {
            // The viewport point (0.5, 0.5) converted to screen space is the centre of the main
            // camera's view.
            transform.position = Camera.main.ViewportToScreenPoint(new Vector3(0.5f, 0.5f));
        }
        else
        {
            base.SetPosition();
        }
    }

    protected virtual void OnInitialize()
    {

    }

    private void LockInput()
    {
        // Blocks keys and clicks, raises the window above its siblings and clears GamePanel's
        // current window. Dtor undoes only the two lock flags.
        SceneObj<GamePanel>.SceneInstance.LockedKeys = true;
        SceneObj<GamePanel>.SceneInstance.LockedClick = true;

        transform.SetAsLastSibling();

        SceneObj<GamePanel>.SceneInstance.CurrentWindow = null;
    }

    private void CtorButton(QTE.QTEButton qteButton, Button button)
    {
        // The enable condition is checked once, at construction. A button is only ever switched
        // off here, never back on.
        if (qteButton.ButtonEnabled != null && !qteButton.ButtonEnabled.Create(SingletonComponent<GameSessionControllersAggregator>.Instance.env).IsMet)
        {
            button.interactable = false;
        }

        TranslateText text = button.GetComponentInChildren<TranslateText>();
        text.wrapStringLength = MaxTextLength;
        text.LocalizationKey = qteButton.TextKey;

        // An empty TextKey marks an unused button, which is hidden.
        if (qteButton.TextKey.Length == 0)
        {
            button.SetActive(false);
        }

        // Removing listeners first keeps a repeated Ctor from stacking handlers.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => ButtonPressed(qteButton.Action));
    }

    protected virtual void ButtonPressed(ICharacterModifyAction action)
    {
        character.DecisionCompleted();
        character.Entity.HandleAction(action);
    }

    public void Dtor(bool destroy = true)
    {
        // The disabled flag makes the unlock happen once. Dtor() unlocks and calls Destroy, which
        // triggers OnDisable, whose Dtor(false) then skips the unlock. The flag is never cleared.
        if (CurrentQTE.LockInput && !disabled)
        {
            SceneObj<GamePanel>.SceneInstance.LockedKeys = false;
            SceneObj<GamePanel>.SceneInstance.LockedClick = false;
        }

        disabled = true;

        if (destroy)
        {
            Destroy(gameObject);
        }
    }

    private void OnDisable()
    {
        // The companion dialog is hidden along with this window, and it is destroyed along with it
        // in OnDestroy.
        if (interfaceDialog != null)
        {
            interfaceDialog.SetActive(false);
        }

        Dtor(false);
    }

    private void OnDestroy()
    {
        if (interfaceDialog != null)
        {
            Destroy(interfaceDialog.gameObject);
        }
    }
}
