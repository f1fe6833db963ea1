/*
 * Holds app-wide settings as a singleton asset. Platform, build type and device id are read live
 * from Unity on each access, while store, version, product name and server URLs are set by other
 * code.
 */
using System;
using UnityEngine;

public class RuntimeSettings : SingletonScriptableObject<RuntimeSettings>, IRuntimeSettings
{
	public Platform Platform
	{
		get
		{
			return RuntimePlatformToPlatform.ToPlatform(Application.platform);
		}
	}

	public AppStore AppStore { get; set; }
	public Version AppVersion { get; set; }

	public bool IsDevelopmentBuild
	{
		get
		{
			return Debug.isDebugBuild;
		}
	}

	public bool IsMasterClient { get; set; }
	public bool BattleValidationEnadbled { get; set; }

	public string DeviceId
	{
		get
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
	}

	public string ProductName { get; set; }
	public string UpdateServerUrl { get; set; }
	public string GameServerUrl { get; set; }

	/// <summary>
	/// Hides the base Instance, so callers reach the settings only through the IRuntimeSettings
	/// interface.
	/// </summary>
	public static new IRuntimeSettings Instance
	{
		get
		{
			return SingletonScriptableObject<RuntimeSettings>.Instance;
		}
	}
}
