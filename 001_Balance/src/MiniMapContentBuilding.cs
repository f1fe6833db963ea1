/*
 * Adds prop icons to a minimap building's image and tracks whether any 2D trigger currently
 * overlaps it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMapContentBuilding : MonoBehaviour {

    [SerializeField]
    private GameObject imageContent;
    [SerializeField]
    private GameObject propIcon;
    public bool isCollided;
    public GameObject parentForCopy;

    void Start () {
		
	}
	
	void Update () {
		
	}

    public void AddPropIcon(Sprite sprite, float angle)
    {
        // The template may be kept inactive, so each copy is turned on here.
        GameObject newPropIcon = Instantiate(propIcon);
        newPropIcon.SetActive(true);
        // Parenting keeps the world position, then scale is reset and rotation is set to the
        // given angle within the image's frame.
        newPropIcon.transform.SetParent(imageContent.transform, true);
        newPropIcon.transform.localScale = new Vector3(1, 1, 1);
        newPropIcon.transform.localRotation = Quaternion.Euler(0, 0, angle);
        newPropIcon.GetComponent<Image>().sprite = sprite;
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        // Any trigger leaving clears the flag, and OnTriggerStay2D sets it again on the next
        // physics step while another trigger still overlaps.
        isCollided = false;
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        isCollided = true;
    }
}
