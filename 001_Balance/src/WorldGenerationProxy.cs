/*
 * Scene component carrying a WorldGenerationSettings reference that survives scene loads.
 */
using System;
using UnityEngine;

public class WorldGenerationProxy : MonoBehaviour
{
	public Balance.WorldGenerationSettings WorldGenerationSettings
	{
		get
		{
			return this.worldGenerationSettings;
		}
	}

	private void Awake()
	{
		// Written as UnityEngine.Object because System.Object is also in scope through the System
		// import.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	[SerializeField]
	private Balance.WorldGenerationSettings worldGenerationSettings;
}
