/*
 * Adds all child graphics, inactive ones included, to InputController.GraphicsToHideArrow when the
 * object wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseButtonUI : MonoBehaviour
{
    void Awake()
    {
        InputController.GraphicsToHideArrow.AddRange(GetComponentsInChildren<Graphic>(true));
    }
}
