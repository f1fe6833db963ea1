/*
 * Keeps a wall lantern's light, lens flares and on and off lamp models in step with its room's
 * light. The Room setter wires the lantern to its room and copies the current state at once. Later
 * switches arrive through OnLightOnOff. They run as a delayed coroutine while the object is
 * active, or at once while it is not.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

public class WallLantern : MonoBehaviour
{
	[SerializeField]
	private Light light;
	[SerializeField]
	private GameObject lamp;
	[SerializeField]
	private GameObject offLamp;
	private LensFlare[] flares;
	private Coroutine switchCoroutine;
	private RoomEntity room;
	private Animator lightAnimator;

	public WallTransform Transform { get; private set; }

	public RoomEntity Room
	{
		get
		{
			return room;
		}

		// On assignment the lantern joins the room's Lanterns, follows its light event, is shown
		// only if the room is available, and gets the animator it uses.
		set
		{
			room = value;
			if (room != null)
			{
				room.OnLightOnOff += OnOffLight;
				room.Lanterns.Add(this);
				gameObject.SetActive(Room.IsAvailable);
				lightAnimator = light.GetComponent<Animator>();
				lightAnimator.SetBool("isOn", room.IsLightOn);
				OnOffLightAndFlares(room.IsLightOn);
				SwitchLamps(room.IsLightOn);
			}
		}
	}

	private void Start()
    {
		Room = GetComponent<IProps>().Room;
		light.shadowNearPlane = 0.1f;
		light.shadowBias = 0.001f;
    }

	private LensFlare[] Flares
	{
		get
		{
			if (flares == null)
			{
				// The true argument also collects flares on inactive children.
				flares = gameObject.GetComponentsInChildren<LensFlare>(true);
			}
			return flares;
		}
	}

	private void OnDestroy()
	{
		if (room != null)
		{
			room.OnLightOnOff -= OnOffLight;
			room.Lanterns.Remove(this);
		}
	}

	private void OnEnable()
	{
		// Re-applies isOn from the light's enabled state, so the animator matches the light when
		// the object is enabled again.
		if (lightAnimator != null)
		{
			lightAnimator.SetBool("isOn", light.enabled);
		}
	}

	private void OnOffLightAndFlares(bool state)
	{
		light.enabled = state;
		Flares.ForEach(f => f.enabled = state);
	}

	private void OnOffLight(bool isOn)
	{
		// Coroutines can run only on active objects, so an inactive lantern switches at once. Any
		// running switch is stopped so that only the latest request applies.
		if (gameObject.activeInHierarchy)
		{
			if (switchCoroutine != null)
			{
				StopCoroutine(switchCoroutine);
			}
			switchCoroutine = StartCoroutine(SwitchLightDelay(isOn));
		}
		else
		{
			OnOffLightAndFlares(isOn);
			SwitchLamps(isOn);
		}
	}

	private IEnumerator SwitchLightDelay(bool isOn)
	{
		// The random wait, drawn between the scatter minimum and maximum, keeps a room's lanterns
		// from switching all at the same moment.
		yield return new WaitForSeconds(UnityEngine.Random.Range(B.gameSettings.visual.Light.LightTimeScatterMin, B.gameSettings.visual.Light.LightTimeScatterMax));
		// When switching on, the light and lamps turn on before the animation, so it plays with
		// the light visible.
		if (isOn)
		{
			OnOffLightAndFlares(true);
			SwitchLamps(true);
		}
		lightAnimator.SetBool("isOn", isOn);
		yield return null;
		// Polls animator layer 0 until its state is named On or Off to match the request.
		yield return new WaitUntil(() => {
			var a = lightAnimator.GetCurrentAnimatorStateInfo(0);
			return a.IsName(isOn ? "On" : "Off");
		});
		// When switching off, the light and lamps turn off only after the Off state is reached.
		if (!isOn)
		{
			OnOffLightAndFlares(false);
			SwitchLamps(false);
		}
		switchCoroutine = null;
	}

	private void SwitchLamps(bool isOn)
	{
		if (lamp != null)
		{
			lamp.SetActive(isOn);
		}
		if (offLamp != null)
		{
			offLamp.SetActive(!isOn);
		}
	}
}
