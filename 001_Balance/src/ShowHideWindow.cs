/*
 * Toggles the window's active state each time ShowHide is called and records the new state.
 */
using UnityEngine;

public class ShowHideWindow : MonoBehaviour
{
    [SerializeField] private GameObject window;

    private bool isShown;

    public void ShowHide()
    {
        isShown = !window.activeSelf;
        
        window.SetActive(isShown);
    }
}
