/*
 * Assigns the main camera to this Canvas once, in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasCameraSetter : MonoBehaviour
{

	//Use this for initialization
	void Awake()
	{
		Canvas canvasComponent = gameObject.GetComponent<Canvas>();

		canvasComponent.worldCamera = Camera.main;
	}
}
