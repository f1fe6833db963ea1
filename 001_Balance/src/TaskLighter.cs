/*
 * Highlights task locator holders near a Hero while its locator can see them. Holders that enter
 * the trigger are lit at once if visible and otherwise queued. Two lists hold the state:
 * highlightingObjects for lit holders and locatorsToLight for holders in range that wait to become
 * visible. Each Update lights queued holders that have become visible, drops destroyed ones, and
 * moves lit holders that lost visibility back to the queue. Leaving the trigger or disabling the
 * component turns off the lights it added. Holder must be set before triggers or Update run.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaskLighter : MonoBehaviour {
    public Hero Holder {
        get;
        set;
    }

    private void OnTriggerEnter(Collider other)
    {
        var targetHolder = other.GetComponentInParent<ITaskLocatorHolder>();
        // Skips objects with no locator holder or no locator, and the Holder itself so it never
        // highlights itself.
        if (targetHolder == null || targetHolder.Locator == null || Holder == targetHolder as Hero)
            return;

        // Visible targets are lit now; the others are queued so Update can retry them.
        if (Holder.Locator.IsVisible(targetHolder.Holder))
        {
            targetHolder.Locator.AddLights();
            highlightingObjects.Add(targetHolder);
        }
        else
            locatorsToLight.Add(targetHolder);
    }

    private void OnTriggerExit(Collider other)
    {
        var targetHolder = other.GetComponentInParent<ITaskLocatorHolder>();
        if (targetHolder == null || targetHolder.Locator == null || Holder == targetHolder as Hero)
            return;

        // Lights are removed only for holders this lighter lit; a queued holder is simply
        // forgotten.
        if (highlightingObjects.Contains(targetHolder))
        {
            targetHolder.Locator.RemoveLights();
            highlightingObjects.Remove(targetHolder);
        }
        else if (locatorsToLight.Contains(targetHolder))
            locatorsToLight.Remove(targetHolder);
    }

    /// <summary>
    /// Turns off every light this lighter added and forgets all tracked holders, so a re-enabled
    /// lighter starts empty.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; i < highlightingObjects.Count; i++)
        {
            highlightingObjects[i].Locator.RemoveLights();
        }
        highlightingObjects.Clear();
        locatorsToLight.Clear();
    }

    List<ITaskLocatorHolder> highlightingObjects = new List<ITaskLocatorHolder>();
    List<ITaskLocatorHolder> locatorsToLight = new List<ITaskLocatorHolder>();

    void Update()
    {
        for (int i = 0; i < locatorsToLight.Count; i++)
        {
            var targetLocator = locatorsToLight[i];
            
            // The cast to MonoBehaviour uses Unity's overloaded null check, which is also true for
            // destroyed objects, so destroyed holders are skipped.
            if (((MonoBehaviour)targetLocator) == null)
                continue;

            if (Holder.Locator.IsVisible(targetLocator.Holder))
            {
                targetLocator.Locator.AddLights();
                highlightingObjects.Add(targetLocator);
            }
        }

        // Promoted and destroyed holders leave the queue after the loop, so the forward iteration
        // above is not disturbed.
        locatorsToLight.RemoveAll(locator => ((MonoBehaviour)locator) == null || highlightingObjects.Contains(locator));

        // Drops lit holders that were destroyed or lost their locator.
        highlightingObjects.RemoveAll(locator => ((MonoBehaviour)locator) == null || locator.Locator == null);

        // Walks backwards so RemoveAt does not skip the next element.
        for (int i = highlightingObjects.Count - 1; i >= 0; i--)
        {
            if (!Holder.Locator.IsVisible(highlightingObjects[i].Holder))
            {
                highlightingObjects[i].Locator.RemoveLights();
                locatorsToLight.Add(highlightingObjects[i]);
                highlightingObjects.RemoveAt(i);
            }
        }

        // Set every frame, which keeps this object on the Ignore Raycast layer.
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }
}
