/*
 * Draws a two-point UI line from this object toward a target, in edit mode as well as in play. The
 * line is shortened at both ends so it stops at the edges of the two shapes.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

[ExecuteInEditMode]
public class LineToParent : MonoBehaviour {

    public UILineRenderer lineRenderer;
    public float selfRadius;
    public float radius;
    public RectTransform target;

	// Use this for initialization
	void Start ()
    {
        // With no target set, the parent is used, and it must be a RectTransform.
        target = target != null ? target : (RectTransform)transform.parent;

        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<UILineRenderer>();
        }
        if(lineRenderer.Points == null || lineRenderer.Points.Length != 2)
        {
            lineRenderer.Points = new Vector2[2];
        }
        
	}
	
	// Update is called once per frame
	void Update ()
    {
        var endPoint = (Vector2)transform.InverseTransformPoint(target.position);
        // Example: target at (100,0) in local space, selfRadius 10, radius 20 gives a line from
        // (10,0) to (80,0).
        var direction = ((Vector2)endPoint).normalized;
        (lineRenderer.Points[0]) = new Vector2(0, 0) + direction * selfRadius;
        (lineRenderer.Points[1]) = endPoint - direction * radius;
        // The points are changed inside the array, so the renderer has to be marked dirty before
        // it redraws.
        lineRenderer.SetAllDirty();
    }
}
