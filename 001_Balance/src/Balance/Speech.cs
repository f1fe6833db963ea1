/*
 * One line of a cut scene: a speaker, a side flag, a screen position, and a key that message
 * passes through LC.T.
 */
using System;
using UnityEngine;

namespace Balance
{
	[Serializable]
	public class Speech
	{
		public string message
		{
			get
			{
				return LC.T(this.messageKey);
			}
		}

		public CutSceneHero hero;

		public bool leftSide;

		public Vector2 position;

		[SerializeField]
		protected string messageKey;
	}
}
