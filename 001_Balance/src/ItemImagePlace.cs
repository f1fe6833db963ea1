/*
 * Keeps at most one ItemImage in a slot, built from a prefab and linked to the slot's optional
 * progress fill.
 */
using Balance;
using UnityEngine;
using UnityEngine.UI;

public class ItemImagePlace : MonoBehaviour
{
    [SerializeField] private GameObject itemImage;

    private UnityEngine.UI.Image progressImage;

    private GameObject imageInstance;

    /// <summary>
    /// The slot's own Image, if any, acts as a progress fill and is reset on Awake and whenever the
    /// slot is disabled.
    /// </summary>
    private void Awake()
    {
        progressImage = GetComponent<UnityEngine.UI.Image>();
        if (progressImage != null)
        {
            progressImage.fillAmount = 0;
        }
    }

    private void OnDisable()
    {
        if (progressImage != null)
        {
            progressImage.fillAmount = 0;
        }
    }

    /// <summary>
    /// Clears the previous icon first, so an empty item leaves the slot empty and returns null. The
    /// progress image joins the icon's SyncSliderToImageFill.
    /// </summary>
    public ItemImage Equip(ItemInstance item, ItemsPoolComponent fromInventory, Ammunition fromAmmunition, bool showAmount = true)
    {
        Disarm();

        if (item.item == null)
        {
            return null;
        }

        imageInstance = Instantiate(itemImage);
        imageInstance.SetParent(this);

        var img = imageInstance.GetComponent<ItemImage>();
        if (img == null) img = imageInstance.AddComponent<ItemImage>();

        img.Init(item, fromInventory, fromAmmunition, showAmount, false);

        if (progressImage != null)
        {
            img.GetComponentInChildren<SyncSliderToImageFill>().images.Add(progressImage);
        }

        return img;
    }

    /// <summary>
    /// Disabled shows half alpha and makes all images ignore raycasts, blocking drag and drop.
    /// </summary>
    public void SetEnabled(bool isEnabled)
    {
        if (imageInstance != null)
        {
            var images = imageInstance.gameObject.GetComponentsInChildren<Image>();

            foreach (var image in images)
            {
                image.raycastTarget = isEnabled;
                image.color = new Color(image.color.r, image.color.g, image.color.b, isEnabled ? 1 : 0.5f);
            }
        }
    }

    /// <summary>
    /// DestroySelf finishes any pending removal first.
    /// </summary>
    public void Disarm()
    {
        if (imageInstance != null)
        {
            imageInstance.GetComponent<ItemImage>().DestroySelf();
        }
    }
}
