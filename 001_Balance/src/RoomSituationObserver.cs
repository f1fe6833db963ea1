/*
 * Keeps the materials of a room's wall or prop in step with that room's light and temperature.
 * Start finds the room, gathers every child material with a _FrostFactor property and subscribes
 * to the room's light and temperature events. Light changes add or remove lights on the prop's
 * locator and set or fade _Ambient, while temperature sets _FrostFactor. The street room instead
 * gets fixed frost and snow settings, applied again every frame when streetProps.changeInRuntime
 * is on.
 */
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using Balance;
using DungeonArchitect;
using UnityEngine;

public class RoomSituationObserver : MonoBehaviour
{
    private bool streetWall;

    public RoomEntity Room { get; set; }

    private List<Material> materials;

    private Coroutine smoothAmbient;
    private IProps prop;
    private int cachedLights;

	// Use this for initialization
	void Start ()
	{
        // A Room set from outside is kept; otherwise it comes from the provider data, directly or
        // through a wall's room, and without one the component removes itself.
        if (Room == null)
	    {
	        var providerData = base.GetComponent<DungeonSceneProviderData>();
            if (providerData != null)
            {
                Room = providerData.model as RoomEntity;
                if (Room == null && providerData.model is WallTransform)
                    Room = (providerData.model as WallTransform).Room;
            }
	    }
	    if (Room == null)
        {
            Destroy(this);
            return;
        }

	    this.prop = base.GetComponentInChildren<IProps>(true);
        var external = false;
	    if (this.prop != null)
	    {
	        var entity = this.prop.Holder as PropsEntity;
            var doorEntity = entity as DoorEntity;
            // A door with a missing side leads outside, and it is passed on below as a street
            // door.
            external = doorEntity != null && (doorEntity.Shape.roomA == null || doorEntity.Shape.roomB == null);
	    }

        Room.OnLightOnOff += LightSwitched;
        Room.OnTemperatureChanged += TemperatureChanged;

        // Renderer.materials hands out instanced copies owned by this component, hence the Destroy
        // calls in OnDestroy.
        this.materials = base.GetComponentsInChildren<MeshRenderer>(true)
            .SelectMany(mesh => mesh.materials.FindAll(mat => mat.HasProperty("_FrostFactor")))
            .ToList();
        this.materials.AddRange(base.GetComponents<MeshRenderer>()
            .SelectMany(mesh => mesh.materials.FindAll(mat => mat.HasProperty("_FrostFactor"))));

        // The initial state is applied without a fade.
        LightSwitched(Room.IsLightOn, false, external);
        TemperatureChanged(B.gameSettings.visual.Frozen.TransparanseByTemperature(Room.Temperature));

        if (Room == Room.Building.StreetRoom)
        {
            this.InitializeStreetMaterials();

            if (B.gameSettings.visual.streetProps.changeInRuntime)
                this.StartCoroutine(this.StreetMaterialsCoroutine());
        }
	}

    private IEnumerator StreetMaterialsCoroutine()
    {
        while (true)
        {
            this.InitializeStreetMaterials();
            yield return null;
        }
    }

    private void InitializeStreetMaterials()
    {
        var props = B.gameSettings.visual.streetProps;
        foreach (var material in this.materials)
        {
            material.SetFloat("_Ambient", B.gameSettings.visual.Light.DarkAmbient);
            material.SetFloat("_FrostFactor", 1f);
            material.SetFloat("_SnowingMin", props.SnowingMin);
            material.SetFloat("_SnowingMax", props.SnowingMax);
            material.SetFloat("_BaseFrostFactor", props.BaseFrostFactor);
            material.SetFloat("_FrostNormalScale", props.FrostNormalScale);
            material.SetVector("_SnowingDirection", props.SnowingDirection);
            material.SetColor("_Color", props.Color);
            material.SetColor("_FrostColor", props.FrostColor);
            material.SetTexture("_FrostAlbedo", props.FrostAlbedo);
            material.SetTexture("_FrostNormalMap", props.FrostNormalMap);
        }
    }

    private void OnDestroy()
    {
        if (Room == null)
            return;

        Room.OnLightOnOff -= LightSwitched;
        Room.OnTemperatureChanged -= TemperatureChanged;

        if (this.materials != null)
        {
            foreach (var material in this.materials)
                Destroy(material);
        }
    }

    private void TemperatureChanged(float normalized)
    {
        if (this.streetWall || this.Room == Room.Building.StreetRoom)
            return;
	    for (int index = 0; index < materials.Count; index++)
	    {
	        materials[index].SetFloat("_FrostFactor", normalized);
	    }
    }

    private void LightSwitched(bool isOn)
    {
        // Event path: it fades only when the component is active and enabled, since a coroutine
        // cannot be started otherwise.
        this.LightSwitched(isOn, base.isActiveAndEnabled);
    }

    public void UpdateLighting()
    {
        // Applies lights banked while the prop had no locator, then clears the bank.
        if (this.cachedLights != 0
            && this.prop != null
            && this.prop.Locator != null)
        {
            this.prop.Locator.AddLights(this.cachedLights);
            this.cachedLights = 0;
        }
    }

    private void LightSwitched(bool isOn, bool smooth, bool streetDoor = false)
    {
        if (Room == Room.Building.StreetRoom)
            return;
        var locator = this.prop == null ? null : this.prop.Locator;
        var up = isOn ? 1 : -1;
        // For a street door, switching off turns into no change: up goes from -1 to 0, so only
        // switching on adds a light.
        if (streetDoor)
            while (up < 0)
            {
                ++up;
            }
        if (locator != null)
        {
            locator.AddLights(up);
        }
        else
        {
            // With no locator yet, the change waits in cachedLights until UpdateLighting runs.
            this.cachedLights += up;
            this.cachedLights = MathfExt.ClampToZero(this.cachedLights);
        }

        if (streetWall)
            return;
        // Any running fade is stopped first so two fades never write _Ambient at once.
        if (this.smoothAmbient != null)
            StopCoroutine(this.smoothAmbient);
        if (smooth)
        {
            this.smoothAmbient = StartCoroutine(this.SmoothAbmientRoutine(isOn));
        }
        else
        {
            SetAmbient(isOn ? B.gameSettings.visual.Light.LightAmbient : B.gameSettings.visual.Light.DarkAmbient);
        }
    }

    private void SetAmbient(float ambient)
    {
        for (var i = 0; i < this.materials.Count; i++)
        {
            this.materials[i].SetFloat("_Ambient", ambient);
        }
    }

    private IEnumerator SmoothAbmientRoutine(bool isOn)
    {
        var start = isOn ? B.gameSettings.visual.Light.DarkAmbient : B.gameSettings.visual.Light.LightAmbient;
        var target = !isOn ? B.gameSettings.visual.Light.DarkAmbient : B.gameSettings.visual.Light.LightAmbient;
        var currentTime = 0f;
        var time = B.gameSettings.visual.Light.SmoothAmbientTime;
        do
        {
            currentTime += Time.deltaTime;
            // A non-positive duration jumps straight to the target. Example: a time of 0.5 with
            // 0.2 s frames gives ratios 0.4, 0.8, then 1.2, which Mathf.Lerp clamps to 1 before
            // the loop ends at 0.6 s.
            var ratio = time <= 0 ? 1 : currentTime/time;
            SetAmbient(Mathf.Lerp(start, target, ratio));
            yield return null;
        } while (currentTime < time);
        this.smoothAmbient = null;
    }
}
