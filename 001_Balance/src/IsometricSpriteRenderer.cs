/*
 * Each frame, in the editor too, sets sortingOrder to y times -10, so lower objects draw on top.
 */
using UnityEngine;

// Matches sprite rendering order to Y values. Used for units/objects
[ExecuteInEditMode]
public class IsometricSpriteRenderer : MonoBehaviour {
    void Update() {
        GetComponent<Renderer>().sortingOrder = (int)(transform.position.y * -10);
    }
}
