/*
 * Each frame, scrolls a named texture by dir per second on every material of this object's
 * renderers, including inactive ones, that has that property.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class AnomalyAnimator : MonoBehaviour
{
	[SerializeField] string textureName;
	[SerializeField] Vector2 dir;

	private IEnumerable<Material> materials;

	private void Start()
	{
		var renderers = GetComponentsInChildren<Renderer>(true);
		var allMaterials = renderers.SelectMany(renderer => renderer.materials);
		 
		materials = allMaterials.FindAll(material => material.HasProperty(textureName));
	}

	private void Update()
	{
		foreach(var mat in materials)
		{
			var offset = mat.GetTextureOffset(textureName);
			// Scaling by deltaTime ties speed to time, not frames: dir (0.1, 0) moves the offset
			// 0.1 UV units per second.
			offset += dir * Time.deltaTime;
			mat.SetTextureOffset(textureName, offset);
		}
	}
}
