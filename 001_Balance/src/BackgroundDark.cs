/*
 * Marks the dimmed background prefab that ControlWithDarkBack puts behind a window; its Button
 * closes the window.
 */
using UnityEngine;

public class BackgroundDark : MonoBehaviour
{
}
