/*
 * Wraps a HighlightingSystem Highlighter to show a constant contour that fades in and out.
 * ContourOn and ContourOff accept an optional lock time. While the lock runs, later calls only
 * update IsContourOn and return without changing what is shown. TimeIsUp clears the lock after
 * that many seconds. Init must run before any contour call, because it supplies the highlighter.
 * The last visible state is remembered so re-enabling restores it.
 */
using HighlightingSystem;
using UnityEngine;

/// <summary>
/// Basic contour highlight implementation
/// </summary>
public class ContourHighlighter : ObjectHighlight
{
    public bool IsContourOn { get; private set; }

    protected Highlighter highlighter;

    protected bool contourByTime;
    private bool contourOn;
    private bool seeThroughPermanentOn;

    /// <summary>
    /// Contour Color ON
    /// </summary>
    public void ContourOn(Color color, float time = 0f, float timeFade = 0.25f)
    {
        // Runs before the lock check, so IsContourOn changes even when the lock makes the visible
        // contour stay as it was.
        OnContourOn();

        if (contourByTime)
            return;

        // A locked call has already returned, so prevValue is false here and any positive time
        // starts a lock; for example, 1.5 blocks changes for 1.5 seconds.
        var prevValue = contourByTime;
        contourByTime = time > 0f;
        if (!prevValue && contourByTime)
            Invoke("TimeIsUp", time);

        contourOn = true;
        highlighter.ConstantOn(color, timeFade);
    }

    /// <summary>
    /// Same as above, contour color OFF
    /// </summary>
    public void ContourOff(float time = 0f, float timeFade = 0.25f)
    {
        OnContourOff();

        if (contourByTime)
            return;

        var prevValue = contourByTime;
        contourByTime = time > 0f;
        if (!prevValue && contourByTime)
            Invoke("TimeIsUp", time);

        contourOn = false;
        highlighter.ConstantOff(timeFade);
    }

    /// <summary>
    /// Adds Highlighter (Contour and See Through) component to current object
    /// </summary>
    public override void Init()
    {
        // Reuses a Highlighter already on the object, or adds one.
        highlighter = GetComponent<Highlighter>();
        if (highlighter == null) highlighter = gameObject.AddComponent<Highlighter>();
    }

    public void OnDestroy()
    {
        // Removes the Highlighter whether Init found it or added it.
        Destroy(highlighter);
    }

    void OnEnable()
    {
        // Shows the contour again without a fade when the last visible call was ContourOn.
        if (contourOn)
            highlighter.ConstantOnImmediate();
    }

    private void OnContourOn()
    {
        IsContourOn = true;
        SeeThroughEnable(IsMouseOver);
    }

    private void OnContourOff()
    {
        IsContourOn = false;
        SeeThroughEnable(false);
    }

    private void SeeThroughEnable(bool state)
    {
    }

    protected override void OnHighlightOn()
    {
        SeeThroughEnable(IsContourOn);
    }

    protected override void OnHighlightOff()
    {
        SeeThroughEnable(false);
    }

    /// <summary>
    /// SeeThrough permanent setter.
    /// </summary>
    public void SetSeeThroughPermanentOn(bool state)
    {
        seeThroughPermanentOn = state;
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it would stop the lock from ever clearing.
    /// </summary>
    private void TimeIsUp()
    {
        contourByTime = false;
    }
}
