/*
 * Decides which start window to show for the current scene. Start instantiates the providers
 * prefab under this object and collects its provider components, which is ready before the first
 * Update. Each frame after the app is initialized, and while no earlier window is still active, it
 * asks the providers in component order. The first handle that is not null is kept.
 */
using StartWindows;
using UnityEngine;

public class StartWindowsController : SingletonComponent<StartWindowsController>
{
    [SerializeField]
    protected StartWindowProviders startWindowProvidersPrefab;

    private IStartWindowProvider[] windowProviders;
    private IStartWindowHandle activeStartWindow;

    protected override void AwakeSingleton()
    {
    }

    private void Start()
    {
        var comp = Scene.Instantiate(startWindowProvidersPrefab);
        comp.gameObject.SetParent(gameObject);

        windowProviders = comp.GetComponents<IStartWindowProvider>();
    }

    private void Update()
    {
        // в случае инициализации не стартуем
        if (!GameApp.Instance.IsInitialized)
            return;

        // A shown window blocks new requests until its handle stops reporting active.
        if (activeStartWindow != null && activeStartWindow.IsActive())
            return;

        var location = this.GetLocation();

        // If every provider returns null, the field stays null and all providers are asked again
        // next frame.
        for (var i = 0; i < windowProviders.Length; i++)
        {
            var provider = windowProviders[i];
            activeStartWindow = provider.ShowStartWindow(location);
            if (activeStartWindow != null)
                break;
        }
    }

    private StartWindowLocation GetLocation()
    {
        if (Scene.ActiveSceneName == "mainMenu")
            return StartWindowLocation.MainMenu;
        if (Scene.ActiveSceneName == "map")
            return StartWindowLocation.Map;
        // Both battle scene names map to the same location.
        if (Scene.ActiveSceneName == "battle" || Scene.ActiveSceneName == "battleDevelopment")
            return StartWindowLocation.Battle;
        if (Scene.ActiveSceneName == "crusade")
            return StartWindowLocation.Crusade;

        // Unrecognized scenes still query providers, with the Unknown location.
        Log.e("Unable to recognize the scene: {0}", Scene.ActiveSceneName);
        return StartWindowLocation.Unknown;
    }

    class Log : LogModule<LogModuleConfigs.UISystem> {}
}
