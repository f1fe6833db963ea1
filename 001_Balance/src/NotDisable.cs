/*
 * Turns its game object back on whenever it is disabled, unless OnDestroy has already run.
 */
using UnityEngine;

public class NotDisable : MonoBehaviour 
{
	private bool isDestoy;

	private void OnDestroy()
	{
		isDestoy = true;
	}

	private void OnDisable()
	{
		if(!isDestoy)
		{
			gameObject.SetActive(true);
		}
	}
}
