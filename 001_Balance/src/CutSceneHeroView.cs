/*
 * Speaker portrait: Hide disables it, Deactivate greys it while it stays visible, and Activate
 * restores full colour.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CutSceneHeroView : MonoBehaviour {

    Image image;

    void Awake() {
        this.image = this.GetComponent<Image>();
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void Activate(Transform place)
    {
        this.gameObject.SetActive(true);
        this.image.color = Color.white;
        // Passing false keeps the local position, rotation and scale relative to the new parent.
        this.transform.SetParent(place, false);
    }

    public void Deactivate()
    {
        this.image.color = new Color(0.5f, 0.5f, 0.5f);
    }
}
