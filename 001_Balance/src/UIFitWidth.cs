/*
 * Once at Start, scales this rect's height by UniqueCamera.Instance.widthMultiplayer, using the
 * height recorded in Awake as the base. E.g. a height of 100 with a multiplier of 1.5 becomes 150.
 */
using UnityEngine;

public class UIFitWidth : MonoBehaviour 
{
	private RectTransform rectangle;

	private float defaultHeight;

	private void Awake()
	{
		rectangle = GetComponent<RectTransform>();
		if(rectangle != null)
		{
			defaultHeight = rectangle.sizeDelta.y;
		}
	}

	private void Start()
	{
		OnFitToCamera();
	}

	private void OnFitToCamera()
	{
		if(rectangle != null)
		{
			Vector2 rectangleSizeDelta = rectangle.sizeDelta;
			rectangleSizeDelta.y = defaultHeight * UniqueCamera.Instance.widthMultiplayer;
			rectangle.sizeDelta = rectangleSizeDelta;
		}
	}
}
