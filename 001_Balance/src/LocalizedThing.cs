/*
 * Abstract scene component whose subclasses define how they reapply their own localized content.
 */
using UnityEngine;

public abstract class LocalizedThing : MonoBehaviour
{
    public abstract void RefreshLocalization();
}
