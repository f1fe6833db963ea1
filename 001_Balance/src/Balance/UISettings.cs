/*
 * Balance asset holding shared UI assets and the rules for window sorting and preloading.
 * PreloadCachedWindows instantiates each listed window, one per frame, opens it and adds it to the
 * ControlModal cache. canCachedWindow tells whether a window is listed. GetSortingLayerIndex gives
 * a window's sorting order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Balance
{
	public class UISettings : SingletonBalanceObject<UISettings>
	{
		public AssetRef<AudioClip> clickSound;
		public AssetRef<AudioClip> windowAppearSound;
		public AssetRef<AudioClip> windowDisappearSound;
		public AssetRef<GameObject> audioSource3D;			// Аудиоисточник используемый при вызове sound.Play();
		public AssetRef<BackgroundDark> background;

		public bool simpleMode = true;
		public int startSortingLayerIndex = 100;
		public int groupsOffset = 1000;
		public int sortingOffset = 5;

		[SerializeField]
		private List<AssetRef<ControlModal>> cachedWindows;		// Список предзагружаемых окон

		public List<ControlGroup> groups;

		[Serializable]
		public class Control
		{
			[HideInInspector]
			public Type type;

			[HideInInspector]
			public string name;
		}

		[Serializable]
		public class ControlGroup
		{
			public List<Control> controls;
		}

		/// <summary> Загрузка списка закешированных окон </summary>
		public IEnumerator PreloadCachedWindows()
		{
			foreach (var cw in cachedWindows)
			{
				var instance = UnityEngine.Object.Instantiate (cw.asset);
				var control = instance.GetComponent<ControlModal> ();
				control.Open ();
				ControlModal.AddToCache (control, false);

				yield return null;
			}
		}

		public bool canCachedWindow (ControlModal wnd)
		{
			return cachedWindows.FindIndex (x => x.asset == wnd) != -1;
		}

		public bool canCachedWindow (string name)
		{
			// Matches by substring, so an instance named mb_ok(Clone) matches an entry whose asset
			// is named mb_ok.
			return cachedWindows.FindIndex (x => name.Contains (x.asset.name)) != -1;
		}

		public int GetSortingLayerIndex(ControlModal control, int prevSortingLayer)
		{
			// Simple mode stacks windows: with sortingOffset 5, a previous order of 100 gives 105.
			if (simpleMode)
				return prevSortingLayer + sortingOffset;

			int startIndex = startSortingLayerIndex;

			int offset = 0;
			// Groups step by groupsOffset and controls by sortingOffset, so with the defaults the
			// second group's third control gets 100 + 1000 + 2 * 5 = 1110. A match needs the exact
			// type and a name containing the entry's name, and an unmatched window gets -1.
			foreach (var group in groups)
			{
				offset = 0;
                foreach (var c in group.controls)
				{
					if (control.GetType() == c.type && control.name.Contains(c.name))
					{
						return (startIndex + offset);
					}
					offset += sortingOffset;
				}
				startIndex += groupsOffset;
			}

			LogModule<LogModuleConfigs.Global>.e("Refresh UI Settings");

			//не в конфиге
			return -1;
		}

	}
}
