/*
 * Each frame, in the editor too, sets the x scale to coeff times DistanceIgnoreZ to target; for
 * example, distance 3 with coeff 2 gives 6.
 */
using EngineExtensions;
using UnityEngine;

[ExecuteInEditMode]
public class DistanceToScaleIgnoreZ : MonoBehaviour {

    [SerializeField]
    private Transform target;
    [SerializeField]
	private float coeff = 1f;

    void Update ()
	{
	    var scale = transform.localScale;
        scale.x = coeff*target.position.DistanceIgnoreZ(transform.position);
	    transform.localScale = scale;
	}	
}
