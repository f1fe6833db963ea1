/*
 * Game log shown in a ScrollRect. After each print it tints the front entry, trims the back entry
 * once the count exceeds the configured maximum, and scrolls to the bottom unless
 * PlayerStartScroll has flagged a player scroll. Pointer events keep
 * InputController.cursorOnGameLog in sync.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrolledGameLog : IGameLog, IPointerEnterHandler, IPointerExitHandler
{
    private ScrollRect scroll;
    private bool isPlayerScroll;

    public GameObject posIfLogOpen;
    public GameObject posIfLogClose;

    protected override void Awake()
    {
        base.Awake();

        scroll = GetComponentInChildren<ScrollRect>();
    }

    protected override void PostPrintCallback()
    {
        messages.First.Value.transition = Selectable.Transition.ColorTint;

        if (messages.Count > B.gameSettings.gameLogSettings.InGameLogMaxMessagesCount)
        {
            Destroy(messages.Last.Value.gameObject);
            messages.RemoveLast();
        }

        // Forcing a canvas update first lets the scroll position use a layout that already
        // includes the new message.
        Canvas.ForceUpdateCanvases();

        ScrollDown();
    }

    private void OnEnable()
    {
        StartCoroutine(ScrollDownOnEnable());
    }

    private void OnDisable()
    {
        // The flag is cleared here so it is not left set if the log is disabled while under the
        // pointer.
        InputController.cursorOnGameLog = false;
    }

    private void ScrollDown()
    {
        if (!isPlayerScroll)
        {
            scroll.verticalNormalizedPosition = 0f;
        }
    }

    private IEnumerator ScrollDownOnEnable()
    {
        // Waiting one frame lets the layout settle after enabling. This scroll ignores
        // isPlayerScroll.
        yield return null;

        scroll.verticalNormalizedPosition = 0f;
    }

    public void PlayerStartScroll()
    {
        isPlayerScroll = true;
    }

    public void PlayerStopScroll()
    {
        isPlayerScroll = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        InputController.cursorOnGameLog = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        InputController.cursorOnGameLog = false;
    }
}
