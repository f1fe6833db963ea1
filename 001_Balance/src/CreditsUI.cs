/*
 * Scrolls the localized credits text upward at speed units per second. It destroys itself once the
 * text has moved past the view height plus its own height, or when a mouse button or Escape is
 * released.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsUI : MonoBehaviour
{
    [SerializeField]
    private Text text;

    [SerializeField]
    private ScrollRect scroll;

    [SerializeField]
    private float speed;

    private Vector3 position;

    void Start()
    {
        text.text = LC.T("CREDITS_NAMES");

        text.transform.localPosition = Vector3.zero;
        position = Vector3.zero;
    }

    void Update()
    {
        position = text.transform.localPosition;
        // Building a new vector pins x and z to 0.
        text.transform.localPosition = new Vector3(0, (position.y + Time.deltaTime * speed));

        bool exitMouse = Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1);
        bool exitKey = Input.GetKeyUp(KeyCode.Escape);

        if (text.transform.localPosition.y > scroll.transform.GetRectTransform().rect.height+text.transform.GetRectTransform().rect.height || exitMouse || exitKey)
        {
            Destroy(this.gameObject);
        }
    }


}
