/*
 * Makes this camera the main camera for a final zone. Awake untags every other camera, points each
 * squad character's camera effect at Camera.main and disables other audio listeners. It also
 * optionally enables god mode, swaps in the zone's idle music and toggles the frost overlay. While
 * active, it pushes its fog fields into RenderSettings every frame. It keeps the game panel paused
 * from OnEnable until the loading screen object goes inactive.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FinalMainCamera : MonoBehaviour
{
    [SerializeField]
    private AudioClip FinalZoneBackgroundTheme;

    [SerializeField]
    private bool EnableGodMode = true;

    [SerializeField]
    private bool disableFrost;

    public bool fog;
    public Color fogColor;
    public float fogDensity;
    public float fogEndDistance;
    public FogMode fogMode;
    public float fogStartDistance;
    private bool paused;

    private void Awake()
    {
        // The other cameras lose their tag so that Camera.main, used just below, cannot resolve to
        // any of them.
        var cameras = FindObjectsOfType<Camera>();
        foreach (var camera in cameras)
        {
            if (camera.gameObject != gameObject)
            {
                camera.tag = "Untagged";
            }
        }

        var team = R.game.world.squad.Characters;
        if (team != null)
        {
            foreach (var character in team)
            {
                character.cameraEffect.targetGameObject = Camera.main.gameObject;
            }
        }

        var listeners = FindObjectsOfType<AudioListener>();
        foreach (var listener in listeners)
        {
            // Only listeners whose direct parent is this transform stay on; a listener on this
            // GameObject itself is disabled too, since its parent is not this transform.
            if (listener.transform.parent != transform)
            {
                listener.enabled = false;
            }
        }

        if (EnableGodMode && B.gameSettings.cheats != null)
        {
            B.gameSettings.cheats.isGodMode = true;
            LogModule<LogModuleConfigs.Global>.i("Enable god mode in final locations");
        }

        if (FinalZoneBackgroundTheme != null && MusicManager.Instance != null)
        {
            MusicManager.Instance.PlayIdleMusic(false);
            MusicManager.Instance.PermanentIdle = true;

            MusicManager.Instance.SetIdleMusic(FinalZoneBackgroundTheme);
        }
        SceneObj<GamePanel>.SceneInstance.frostImage.SetActive(!disableFrost);
    }

    void OnEnable()
    {
        // With no game panel in the scene, nothing is paused and paused stays false, so Update
        // never unpauses.
        if (SceneObj<GamePanel>.SceneInstance == null)
        {
            return;
        }

        SceneObj<GamePanel>.SceneInstance.Pause(true);
        paused = true;
    }

    private void Update()
    {
        // The fog is reapplied each frame, so edits to these public fields show up immediately.
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.fogEndDistance = fogEndDistance;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogStartDistance = fogStartDistance;


        // Unpauses once, on the first frame the loading screen object is inactive.
        if (!LoadingScreen.Instance.gameObject.activeSelf && paused)
        {
            SceneObj<GamePanel>.SceneInstance.Pause(false);
            paused = false;
        }
    }
}
