/*
 * Static shortcuts into the balance data. Each property reads the GameSettings of the
 * GameBalanceSingletones singleton component on every access, so no value is cached here.
 */
using Balance;
using UnityEngine;

public static class B
{
	public static GameSettings gameSettings => SingletonComponent<GameBalanceSingletones>.Instance.GameSettings;
	public static WorldGenerationSettings worldGeneration => gameSettings.WorldGenerationSettings;
	public static WorldGenerationSettings WG => worldGeneration;
	public static ArcticBaseConfig ABC => gameSettings.WorldGenerationSettings.ArcticBaseConfig;

	public static ResourceSettings res => B.gameSettings.resourcesSettings;
}
