/*
 * Base of the application singleton on the persistent app prefab. The statics give the app's
 * identity from the running player: identifier, version, short version (major.minor) and
 * platform. On starting it boots the app behind the loading screen: the asset bundles, then the
 * balance, each published to its accessor, then the subclass's Initialize. IsInitialized turns
 * true once Initialize has finished.
 */
using System.Collections;
using UnityEngine;

public abstract class GameApplication : SingletonPrefabObj<GameApplication>
{
	public static string AppIdentifier
	{
		get { return Application.identifier; }
	}

	public static string Version
	{
		get { return Application.version; }
	}

	/// <summary>
	/// The first two parts of Version, e.g. "1.2" for "1.2.345".
	/// </summary>
	public static string ShortVersion
	{
		get
		{
			var parts = Version.Split('.');
			return parts.Length > 2 ? parts[0] + "." + parts[1] : Version;
		}
	}

	public static Platform Platform
	{
		get { return RuntimePlatformToPlatform.ToPlatform(Application.platform); }
	}

	public bool IsInitialized { get; protected set; }

	/// <summary>
	/// The balance the boot loaded, for lookups by type and name.
	/// </summary>
	public IBalanceAccessor BalanceAccessor { get; private set; }

	protected override void AwakeSingleton()
	{
	}

	/// <summary>
	/// The boot, once every object of the scene is awake. The loaders ask the player themselves
	/// when a load fails (LoadingManager); a built-in balance that is not accepted makes
	/// LoadBuiltInBalance throw, so the boot stops there and IsInitialized stays false.
	/// </summary>
	private IEnumerator Start()
	{
		LoadingScreen.Show();

		var assetBundleLoader = SingletonComponent<AssetBundleLoader>.Instance;
		yield return StartCoroutine(assetBundleLoader.UpdateAndLoadAssetBundles());
		SingletonComponent<AssetBundleAccessor>.Instance.SetAssetBundlesInstance(assetBundleLoader.AssetBundlesInstance);
		LoadingScreen.UpdateProgress(0.5f);

		var balanceLoader = SingletonComponent<BalanceLoader>.Instance;
		yield return StartCoroutine(balanceLoader.UpdateAndLoadBalance());
		var balanceAccessor = new BalanceAccessor();
		balanceAccessor.SetBalanceInstance(balanceLoader.BalanceInstance);
		BalanceAccessor = balanceAccessor;
		LoadingScreen.UpdateProgress(0.9f);

		yield return StartCoroutine(Initialize());
		LoadingScreen.LoadComplete();
	}

	public abstract IEnumerator Initialize();
}
