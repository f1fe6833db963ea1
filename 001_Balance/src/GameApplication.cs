/*
 * Base of the application singleton on the persistent app prefab. The statics give the app's
 * identity from the running player: identifier, version, short version (major.minor) and
 * platform. IsInitialized turns true once the subclass's Initialize has finished.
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

	protected override void AwakeSingleton()
	{
	}

	public abstract IEnumerator Initialize();
}
