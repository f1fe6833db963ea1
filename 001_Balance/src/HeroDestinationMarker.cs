/*
 * On Awake, each target renderer gets the texture at the same index as its main texture, so
 * textures needs at least as many entries as targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroDestinationMarker : MonoBehaviour
{
	[SerializeField]
	private List<MeshRenderer> targets;

	[SerializeField]
	private List<Texture2D> textures;

	private void Awake()
	{
		for (int i = 0; i < targets.Count; i++)
		{
			targets[i].material.SetTexture("_MainTex", textures[i]);
		}
	}
}
