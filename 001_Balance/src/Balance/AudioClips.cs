/*
 * Singleton balance object that holds asset references to music and sound clips, plus start
 * offsets for the menu and battle music. It only stores this data and plays nothing itself.
 */
using UnityEngine;
using FullInspector;
using Balance;

namespace Balance
{
	public class AudioClips : SingletonBalanceObject<AudioClips>
	{
		public AssetRef<AudioClip> menuMusic;

		public float menuMusicStartPosition;

		public AssetRef<AudioClip> battleMusic;

		public float battleMusicStartPosition;

		public AssetRef<AudioClip> receiveCrystals;
		public AssetRef<AudioClip> spendCrystals;
		public AssetRef<AudioClip> spendCoins;
		public AssetRef<AudioClip> levelUp;

		public AssetRef<AudioClip> battleWin;
		public AssetRef<AudioClip> battleLose;

	}
}
