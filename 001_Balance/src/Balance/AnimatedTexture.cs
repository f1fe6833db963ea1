/*
 * Pairs a texture with a playback rate in frames per second, defaulting to 16.
 */
using UnityEngine;

namespace Balance
{
	public class AnimatedTexture
	{
		public Texture texture;

		public float framesPerSecond = 16f;
	}
}
