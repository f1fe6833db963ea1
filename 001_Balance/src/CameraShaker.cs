/*
 * Shakes the object by adding a sum of two cosine waves on each axis to its position, and fades
 * the shake in over one second.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
	public Vector3 freq0;
	public Vector3 freq1;
	public Vector3 amp0;
	public Vector3 amp1;
	float enable;
	Vector3 shift;
	float phase;
	
	Vector3 CalcShift(float phase)
	{
		Vector3 p = Vector3.zero;
		p.x = Mathf.Cos(freq0.x * phase) * amp0.x + Mathf.Cos(freq1.x * phase) * amp1.x;
		p.y = Mathf.Cos(freq0.y * phase) * amp0.y + Mathf.Cos(freq1.y * phase) * amp1.y;
		p.z = Mathf.Cos(freq0.z * phase) * amp0.z + Mathf.Cos(freq1.z * phase) * amp1.z;
		return p;
	}
	
	void Update()
	{
		// Removes last frame's offset before adding the new one, so the shake never builds up into
		// drift of the base position.
		transform.position -= shift;
		shift = CalcShift(phase) * enable;
		transform.position += shift;

		float dt = Time.deltaTime;
			
		enable += dt;
		phase += dt;

		if(enable > 1.0f)
			enable = 1.0f;
	}
	
}
