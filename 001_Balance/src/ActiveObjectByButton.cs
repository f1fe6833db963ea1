/*
 * Toggles the assigned object on or off each time the chosen key is released; the default key is
 * Dollar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ActiveObjectByButton : MonoBehaviour 
{
	[ SerializeField ]
	private GameObject	Object;
	[ SerializeField ]
	private KeyCode		KeyCode = KeyCode.Dollar;

	private	void Update()
	{
		if ( Input.GetKeyUp( KeyCode ) )
		{
			Object.SetActive( !Object.activeSelf );
		}
	}
}
