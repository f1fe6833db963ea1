/*
 * Runs a coin-toss quick-time event on top of the base dialog: a button whose action is a
 * QTECoinAction starts CoinAnimation, while any other action takes the base path. The coroutine
 * disables both buttons, draws the outcome up front from GetRandomCoin, then drives the
 * RawImageAnimator through a middle phase and an alternating end phase that stops on the outcome's
 * face. It then applies the outcome action, enlarges and shifts the coin while the description
 * types in, and turns the yes button into a continue button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Balance;

public class QTECoinWindow : QTEDialogWindow
{
    [SerializeField]
    private Texture2D begin;

    [SerializeField]
    private Texture2D middle;

    [SerializeField]
    private Texture2D success;

    [SerializeField]
    private Texture2D failure;

    [SerializeField]
    private float startDelayTime = 1;

    [SerializeField]
    private int beginCycles = 3;

    [SerializeField]
    private int middleCycles = 6;

    [SerializeField]
    private int endCycles = 3;

    [SerializeField]
    private float endDelayTime = 2;

    [SerializeField]
    private float frameSpeed = 16;

    [SerializeField]
    private float textAppearanceTime = 1;

    [SerializeField]
    private float coinSizeOnCompletion = 1.2f;

    [SerializeField]
    private Vector2 coinOffsetOnCompletion = new Vector2(-50, 0);

    protected override int MaxTextLength
    {
        get
        {
            // Overrides the base value of Int32.MaxValue, so button labels and the outcome
            // description wrap at the configured coin-QTE length.
            return B.gameSettings.visual.tooltip.MaxCharsInCoinQTEString;
        }
    }

    private RawImageAnimator animator;

    private ColorBlock defaultColors;

    private void Awake()
    {
        animator = GetComponentInChildren<RawImageAnimator>();
        // The colors are captured once here so that ShowContinueButton can restore them after
        // CoinAnimation swaps in a modified block.
        defaultColors = yesButton.colors;
    }

    protected override void ButtonPressed(ICharacterModifyAction action)
    {
        // Coin actions skip the base call, so DecisionCompleted is deferred until the continue
        // button is clicked.
        QTE.QTEButton.QTECoinAction coinAction = action as QTE.QTEButton.QTECoinAction;

        if (coinAction != null)
        {
            StartCoroutine(CoinAnimation(coinAction));
        }
        else
        {
            base.ButtonPressed(action);
        }
    }

    protected override void OnInitialize()
    {
        character.Entity.HandleAction(CurrentQTE.OnAppearAction);

        if (SceneObj<GamePanel>.SceneInstance.activePauseLabel != null)
        {
            // The window takes the pause label's sibling index, which ties its draw order to that
            // label. With no label, the order is left as it is.
            transform.SetSiblingIndex(SceneObj<GamePanel>.SceneInstance.activePauseLabel.transform.GetSiblingIndex());
        }
    }

    private IEnumerator CoinAnimation(QTE.QTEButton.QTECoinAction coinAction)
    {
        // Copying the defaults with disabledColor set to the highlighted color keeps the pressed
        // button looking highlighted once both buttons are made non-interactable. Only the pressed
        // button gets this block.
        ColorBlock block = defaultColors;
        block.disabledColor = block.highlightedColor;

        if (coinAction == CurrentQTE.YesButton.Action)
        {
            yesButton.colors = block;
        }
        else
        {
            noButton.colors = block;
        }

        yesButton.interactable = false;
        noButton.interactable = false;

        // The outcome is drawn before any animation, and everything after only shows it.
        QTE.QTEButton.QTECoinAction.CoinAction action = R.game.world.randomController.GetRandomCoin(coinAction.randomTag, coinAction.Actions);

        yield return new WaitForSeconds(startDelayTime);

        animator.Play = true;

        yield return new WaitUntil(() => animator.Cycles >= beginCycles);

        animator.SetTexture(middle, frameSpeed, true);

        yield return new WaitUntil(() => animator.Cycles >= middleCycles);

        Texture2D startTex = action.Success ? success : failure;
        Texture2D endTex = action.Success ? failure : success;
        // With a non-negative Next(), this adds 0 or 1, giving the toss a random extra flip. The
        // parity below then picks the first face so that the count still lands on startTex, the
        // drawn outcome's face.
        int endCycles = this.endCycles + R.game.world.Random.Next() % 2;
        bool odd = endCycles % 2 == 1;

        animator.SetTexture(odd ? startTex : endTex, frameSpeed, true);

        int cycle = animator.Cycles;

        // Each time the cycle count changes, the face is chosen by parity so that cycle endCycles
        // - 1 shows startTex. With endCycles 3 (odd), cycle 2 is even and gets startTex; with
        // endCycles 4 (even), cycle 3 is odd and again gets startTex. The loop exits halfway
        // through that cycle.
        do
        {
            if (cycle != animator.Cycles)
            {
                cycle = animator.Cycles;
                bool cycleOdd = cycle % 2 == 1;
                Texture2D texture;

                if (odd)
                {
                    texture = cycleOdd ? endTex : startTex;
                }
                else
                {
                    texture = cycleOdd ? startTex : endTex;
                }

                int frame = animator.Frame;

                // The swap is held until the animator steps to a new frame, so the texture changes
                // together with a frame step.
                yield return new WaitUntil(() => frame != animator.Frame);

                animator.SetTexture(texture, frameSpeed, false);
            }

            yield return null;
        } while (animator.Cycles < endCycles - 1 || animator.NormalizedTime < 0.5f);

        // Stopping and pinning NormalizedTime at 0.5 freezes the coin at the point where the loop
        // exited, which is the startTex face.
        animator.Play = false;
        animator.NormalizedTime = 0.5f;

        yield return new WaitForSeconds(endDelayTime);

        character.Entity.HandleAction(action.Action);

        string description = action.Description.WrapStringByLength(MaxTextLength, false);

        ContentSizeFitter sizeFitter = GetComponentInChildren<ContentSizeFitter>();
        // The LayoutElement's minimum width and height are pinned to the current size, so the
        // layout fitted by the ContentSizeFitter cannot get smaller while the text changes and the
        // coin grows.
        LayoutElement layoutElement = sizeFitter.gameObject.AddComponent<LayoutElement>();

        RectTransform rectTransform = (RectTransform)layoutElement.transform;

        layoutElement.minWidth = rectTransform.sizeDelta.x;
        layoutElement.minHeight = rectTransform.sizeDelta.y;
        
        RectTransform coinRect = (RectTransform)animator.transform;
        // Neither tween is awaited; both run alongside SmoothText over the same
        // textAppearanceTime. With the defaults, a 100x100 coin grows to 120x120 and moves 50
        // units left.
        coinRect.DOSizeDelta(coinRect.sizeDelta * coinSizeOnCompletion, textAppearanceTime);
        coinRect.DOLocalMove(coinRect.localPosition + (Vector3)coinOffsetOnCompletion, textAppearanceTime);

        yield return message.SmoothText(description, textAppearanceTime);

        ShowContinueButton(action.ContinueAction);
    }

    private void ShowContinueButton(ICharacterModifyAction continueAction)
    {
        noButton.SetActive(false);
        yesButton.interactable = true;
        yesButton.colors = defaultColors;

        TranslateText text = yesButton.GetComponentInChildren<TranslateText>();
        text.wrapStringLength = MaxTextLength;
        text.LocalizationKey = "QteCoinWindow_Continue";

        // Replacing all listeners stops the yes button from re-running the coin action. Its click
        // now completes the decision and then applies continueAction.
        yesButton.onClick.RemoveAllListeners();
        yesButton.onClick.AddListener(() =>
        {
            character.DecisionCompleted();
            character.Entity.HandleAction(continueAction);
        });
    }
}
