/*
 * Sets this object's Image as the inherited localization target, when one exists, before the base
 * Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedImage : LocalizedAsset
{
    public override void Awake()
    {
        var img = GetComponent<Image>();

        if (img != null)
        {
            localizeTarget = img;
        }

        base.Awake();
    }
}
