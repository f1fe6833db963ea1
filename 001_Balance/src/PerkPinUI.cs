/*
 * Shows exactly one of the two pin images, chosen by the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkPinUI : MonoBehaviour 
{
    [SerializeField]
    private Image pinOn;
    [SerializeField]
    private Image pinOff;

    public void Enable(bool isEnable)
    {
        pinOff.gameObject.SetActive(!isEnable);
        pinOn.gameObject.SetActive(isEnable);
    }
}
