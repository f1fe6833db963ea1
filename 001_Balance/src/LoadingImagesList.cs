/*
 * Asset listing images to pick from, such as loading screen backgrounds or portraits of fallen
 * heroes.
 */
using UnityEngine;

public class LoadingImagesList : ScriptableObject
{
	public Sprite[] images;
}
