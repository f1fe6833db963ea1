/*
 * Toggles the red backing of a repair-window slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemImagePlaceRepairWindow : MonoBehaviour
{
    [SerializeField] private Image redBack;
    
    public void RedBack(bool isRed)
    {
        redBack.gameObject.SetActive(isRed);
    }
}
