/*
 * Aims a hero's hand-held flashlight toward the cursor and manages its lights. Init finds the spot
 * light, point light, TaskLighter and lens flare in the model and caches their base intensity and
 * brightness. One frame later the light is switched on only if the hero's room is not lit. Each
 * late update eases an aim angle toward a target, which is the cursor or zero while the hero runs,
 * is busy or the zone changes. That angle goes to the hero as a normalized value. The update also
 * hides the spot near wall tiles, limits it to the room's light mask and fades the flare by how
 * directly the beam faces the camera.
 */
using System.Collections;
using DG.Tweening;
using UniLinq;
using UnityEngine;

public class CursorFlashlight : WeaponToolObject
{
	public enum FlashlightRegime
	{
		Forward = 0,
		Backward = 1,
		Off = 2
	}

	/// <summary>
	/// Flare brightness read at Init; updateLensflare scales it by a 0 to 1 factor.
	/// </summary>
	private float brightness;

	private Light forwardLight;

	private Light backwardLight;

	private LensFlare lensFlare;

	/// <summary>
	/// Last regime other than Off, restored by SwitchRegime(true).
	/// </summary>
	private FlashlightRegime currentRegime;

	private TaskLighter taskLighter;

	private float angle;

	private float targetAngle;

	/// <summary>
	/// Spot intensity read at Init, used as the fade target when switching on.
	/// </summary>
	private float intensity;

	private Hero hero;

	public float turnSpeed = 200f;

	public float lensFlareAngle = 45f;

	public float turnOnTime = 1f;

	public float LightAngle => forwardLight.spotAngle;

	public GameObject Model => modelInstance;

	public override void Init(Character character, Balance.Equipment equipment)
	{
		base.Init(character, equipment);
		hero = (Hero)base.character;
		StartCoroutine(SwitchOnLayer());
		Light[] lights = base.modelInstance.GetComponentsInChildren<Light>(true);
		forwardLight = ArrayExtensions.Find(lights, (Light light) => light.type == LightType.Spot);
		backwardLight = ArrayExtensions.Find(lights, (Light light) => light.type == LightType.Point);
		taskLighter = base.modelInstance.GetComponentInChildren<TaskLighter>(true);
		taskLighter.Holder = hero;
		intensity = forwardLight.intensity;
		lensFlare = forwardLight.gameObject.GetComponent<LensFlare>();
		brightness = lensFlare.brightness;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		hero.HasFlashlight = false;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (hero.IsRunning || (hero.Fear && hero.Goes) || SceneObj<GamePanel>.SceneInstance.NextZoneTransition || hero.CurrentState == CharacterState.StateType.Anabiosis || hero.CurrentState == CharacterState.StateType.Busy)
		{
			targetAngle = 0f;
		}
		else if (!InputController.IsGameStopped && !InputController.IsInventoryOpen && !ShouldReturn())
		{
			targetAngle = hero.DeltaModelAngleToCursor;
			// Remaps the cursor delta: -30 becomes -150 and 30 becomes 150, while exactly 0 stays
			// 0.
			if (targetAngle < 0f)
			{
				targetAngle = -180f - targetAngle;
			}
			if (targetAngle > 0f)
			{
				targetAngle = 180f - targetAngle;
			}
		}
		// Turns at most turnSpeed degrees per second; at the default 200 and 60 fps, that is about
		// 3.3 degrees per frame.
		angle = Mathf.MoveTowards(angle, targetAngle, Time.deltaTime * turnSpeed);
		TurnUpperBodyToMouse(angle);
		// The beam direction is flattened to the horizontal plane before the wall check.
		Vector3 forward = this.forwardLight.transform.TransformDirection(Vector3.forward);
		forward = new Vector3(forward.x, 0f, forward.z);
		forward.Normalize();
		float rayBackOffset = 0.5f;
		// The ray starts 0.5 behind the lens so a wall touching it is still hit; its length is
		// twice shadowNearPlane plus that offset.
		Vector3 rayOrigin = this.forwardLight.transform.position - forward * rayBackOffset;
		RaycastHit[] hits = Physics.RaycastAll(rayOrigin, forward, 2f * this.forwardLight.shadowNearPlane + rayBackOffset, InputController.WorldLayers);
		bool wallAhead = hits.Any((RaycastHit h) => h.collider.gameObject.GetComponent<WallTile>() != null);
		// The spot is hidden whenever any hit carries a WallTile, not only the nearest one.
		this.forwardLight.SetActive(!wallAhead);
		LayerMask roomLightMask = ShapeGenerator.GetRoomLightMask(hero.Entity.room?.Shape, true);
		this.forwardLight.cullingMask = roomLightMask;
		updateLensflare();
	}

	private void updateLensflare()
	{
		Vector3 forward = this.forwardLight.transform.TransformDirection(Vector3.forward);
		Vector3 beamDirection = new Vector3(forward.x, 0f, forward.z).normalized;
		forward = -Camera.main.transform.forward;
		Vector3 toCamera = new Vector3(forward.x, 0f, forward.z).normalized;
		// Angle in degrees between the flat beam and the flat direction toward the camera; the
		// constant converts radians to degrees.
		float angleToCamera = Mathf.Acos(Vector3.Dot(beamDirection.normalized, toCamera)) * 57.29578f;
		// With lensFlareAngle 45, an angle of 0 gives factor 1, 22.5 gives 0.5, and 45 or more
		// gives 0.
		float flareFactor = 1f - Mathf.Min(angleToCamera, lensFlareAngle) / lensFlareAngle;
		lensFlare.brightness = flareFactor * brightness;
	}

	private void TurnUpperBodyToMouse(float angle)
	{
		// Maps the angle to -1..1 with the sign flipped, so 45 gives -0.5 and anything beyond ±90
		// is clamped to ∓1.
		float flashlightAngle = (0f - Mathf.Clamp(angle / 90f, -1f, 1f));
		hero.FlashlightAngle = flashlightAngle;
	}

	private bool ShouldReturn()
	{
		return !hero.ShouldFollowMouse || hero.IsBusy;
	}

	private IEnumerator SwitchOnLayer()
	{
		// Waits one frame before checking the room.
		yield return null;
		bool roomLit = hero.Entity.CurrentRoom != null && hero.Entity.CurrentRoom.IsLightOn;
		SwitchOnOff(!roomLit);
	}

	public void SwitchOnOff(bool isOn)
	{
		// Intensity fades over turnOnTime, but the model is shown or hidden at once, so switching
		// off hides it before the fade ends.
		ShortcutExtensions.DOIntensity(forwardLight, (!isOn) ? 0f : intensity, turnOnTime);
		modelInstance.SetActive(isOn);
		// The hero counts as having a flashlight only while it is on and the hero neither carries
		// nor is carried.
		hero.HasFlashlight = isOn && hero.Carried == null && hero.Carrier == null;
		if (B.worldGeneration.Editor.logCharacterAgent)
		{
			LogModule<LogModuleConfigs.Global>.i("Hero {0} switches his flashlight {1}.", new object[2]
			{
				hero.Entity.name,
				(!isOn) ? "off" : "on"
			});
		}
	}

	public void SwitchRegime(bool isOn)
	{
		// Passing false turns the lights off without forgetting the regime, so passing true later
		// restores it.
		SwitchRegime((!isOn) ? FlashlightRegime.Off : currentRegime);
	}

	public void SwitchRegime(FlashlightRegime regime)
	{
		if (regime != FlashlightRegime.Off)
		{
			currentRegime = regime;
		}
		// Forward enables both lights, Backward only the point light, and Off disables both and
		// hides the task lighter.
		forwardLight.enabled = regime == FlashlightRegime.Forward;
		backwardLight.enabled = regime == FlashlightRegime.Forward || regime == FlashlightRegime.Backward;
		taskLighter.gameObject.SetActive(regime != FlashlightRegime.Off);
	}
}
