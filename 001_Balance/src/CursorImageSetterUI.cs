/*
 * While the pointer is over this UI element, swaps the system cursor for a centred sprite and can
 * also spawn a prefab child that follows the mouse.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class CursorImageSetterUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Sprite cursorTexture;
    [SerializeField]
    private GameObject cursorPrefab;

    private CursorMode cursorMode = CursorMode.Auto;
    private Vector2 hotSpot = Vector2.zero;


    GameObject customGO;

    public void OnPointerEnter(PointerEventData data)
    {
        if (cursorPrefab != null) customGO = Instantiate(cursorPrefab);
        if (customGO != null) customGO.transform.SetParent(this.transform);
        // The hotspot is the sprite centre. cursorTexture must be set.
        CursorSetter.CustomCursor(cursorTexture, new Vector2(cursorTexture.rect.width/2.0f, cursorTexture.rect.height/2.0f));
    }

    public void OnPointerExit(PointerEventData data)
    {
        CursorSetter.DefaultCursor();
        if (customGO != null) Destroy(customGO);
    }

    void Update()
    {
        // Moved every frame to the mouse position while it exists.
        if (customGO != null) customGO.transform.position = InputController.MouseScreenPos;
    }

    void OnDisable()
    {
        // Restores the cursor here too, so it doesn't stay custom if the element is disabled while
        // hovered.
        CursorSetter.DefaultCursor();
        if (customGO != null) Destroy(customGO);
    }
}
