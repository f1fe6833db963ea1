/*
 * Drives visuals from a normalized lifetime value by interpolating each effect between its dead
 * and alive settings. Visualize hands the same value to every configured visualizer. The shader
 * visualizer applies each of its parameters to each material on its renderer, and skips materials
 * that lack the named property.
 */
using FullInspector;
using UnityEngine;

public class AnomalyLifetimeVisualizer : BaseBehavior {

	[SerializeField] Visualizer[] visualizers;

	public void Visualize(float normalizedLifetime) {
		visualizers.ForEach(visualizer => visualizer.Visualize(normalizedLifetime) );
	}

	private interface Visualizer {
		void Visualize(float normalizedLifetime);
	}

	private class ParticleVisualizer : Visualizer {

		[SerializeField] ParticleSystem particles;
		[SerializeField] Color dead, alive;

		public void Visualize(float normalizedLifetime) {
			// Color.Lerp clamps the value to 0..1, so values outside that range give the dead or
			// alive color.
			particles.startColor = Color.Lerp(dead, alive, normalizedLifetime);
		}
	}

	private class ScaleObjVisualizer : Visualizer {

		[SerializeField] Transform obj;
		[SerializeField] float dead, alive;

		public void Visualize(float normalizedLifetime) {
			// This is not clamped, so with dead 0.5 and alive 2, a lifetime of 0.5 gives scale
			// 1.25 and a lifetime of 1.5 gives 2.75.
			obj.localScale = Vector3.one * (dead + (alive - dead) * normalizedLifetime);
		}
	}

	private class ShaderVisualizer : Visualizer {

		[SerializeField] Renderer mesh;
		[SerializeField] Parameter[] parameters;

		public void Visualize(float normalizedLifetime) {
			// Renderer.materials returns this renderer's own material instances, so shared
			// materials are left unchanged.
			foreach( var mat in mesh.materials ) {
				foreach( var parameter in parameters ) {
					parameter.Change(mat, normalizedLifetime);
				}
			}
		}

		private interface Parameter {
			void Change(Material material, float normalizedLifetime);
		}
		private class FloatParameter : Parameter {
			[SerializeField] string name;
			[SerializeField] float dead, alive;

			public void Change(Material material, float normalizedLifetime) {
				if( material.HasProperty(name) ) {
					material.SetFloat(name, dead + (alive - dead) * normalizedLifetime);
				}
			}
		}
		private class ColorParameter : Parameter {
			[SerializeField] string name;
			[SerializeField] Color dead, alive;

			public void Change(Material material, float normalizedLifetime) {
				if( material.HasProperty(name) ) {
					material.SetColor(name, Color.Lerp(dead, alive, normalizedLifetime));
				}
			}
		}
	}

}
