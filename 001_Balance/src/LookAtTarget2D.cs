/*
 * Each frame, in the editor too, turns this object about z toward target by comparing local
 * positions, which assumes both share a parent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAtTarget2D : MonoBehaviour {

    [SerializeField]
    private Transform target;

    [SerializeField]
    private float offset = 180f;
    void Update ()
    {
        var targetPosition = target.localPosition;
        var angle = Mathf.Atan2(targetPosition.y - transform.localPosition.y, target.localPosition.x - transform.localPosition.x);
        // With the default offset of 180, local -x faces the target.
        var degrees = offset + 57.29578f * angle;
        transform.localEulerAngles = new Vector3(0.0f, 0.0f, degrees);
        
	}
}
