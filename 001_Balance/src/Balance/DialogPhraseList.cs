/*
 * Balance object holding a list of phrases. Each phrase exposes a probability weight, default 1,
 * through IProbability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Balance;

namespace Balance
{
	public class DialogPhraseList: BalanceObject<DialogPhraseList>
	{
		public List<Phrase> phrases = new List<Phrase>();

		[Serializable]
		public class Phrase: IProbability
		{
			public string phrase;
			public float probability = 1f;

			public float Probability {
				get { return probability; }
				set { this.probability = value; }
			}
		}
	}
}
