/*
 * At Start, each listed object is deactivated and then reactivated after its own random delay
 * between timeMin and timeMax seconds, so the objects appear staggered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayGameobjectEnable : MonoBehaviour
{
	public GameObject[] objects;
	public float timeMin;
	public float timeMax;

	IEnumerator StartSystem(GameObject sys, float time)
	{
		yield return new WaitForSeconds(time);
		sys.gameObject.SetActive(true);
		yield break;
	}

	private void Start()
	{
		foreach (var obj in objects)
		{
			// Random.value lies in [0,1], so min 1, max 3 and value 0.5 give a 2-second delay.
			var randTime = timeMin + (timeMax - timeMin) * UnityEngine.Random.value;
			obj.gameObject.SetActive(false);
			StartCoroutine(StartSystem(obj, randTime));
		}
	}
}
