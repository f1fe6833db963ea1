/*
 * Shows an arrow at the clamped mouse position while the pointer is near a screen edge, hiding the
 * system cursor meanwhile. The arrow starts inactive and listens to InputController until
 * destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArrowEdge : MonoBehaviour
{
    void Awake()
    {
        InputController.OnMouseNearEdge += MouseNearEdge;
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        InputController.OnMouseNearEdge -= MouseNearEdge;
    }

    private void MouseNearEdge(Vector3 edge)
    {
        // A zero edge vector means the pointer is near no edge.
        var isActive = edge != Vector3.zero;
        gameObject.SetActive(isActive);
        Cursor.visible = !isActive;
        if (!gameObject.activeInHierarchy) return;
        gameObject.transform.position = InputController.MouseScreenClampPos;
        // With x negated, an edge of (1,0,0) becomes (-1,0,0), whose look yaw of 270 degrees
        // becomes the arrow's z rotation.
        edge.x = -edge.x;
        var angle = Quaternion.LookRotation(edge).eulerAngles;
        gameObject.transform.eulerAngles = new Vector3(0, 0, angle.y);
    }
}
