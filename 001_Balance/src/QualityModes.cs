/*
 * Picks a graphics quality level index and a power-save flag, and saves both in PlayerPrefs.
 * QualityLevel returns a saved level if there is one. Otherwise it walks the presets in order and
 * takes each one whose screen and memory thresholds the device meets. It stops at the first preset
 * that fails, and falls back to Unity's current level when nothing matched.
 */
using System;
using System.Linq;
using UniLinq;
using UnityEngine;

public class QualityModes : SingletonScriptableObject<QualityModes>
{
	private const string kQualityModesQualityLevel = "QualityModesQualityLevel";
	private const string kQualityModesPowerSave = "QualityModesPowerSave";

	public QualityPresetsByDeviceSpecs[] qualityPresets;

	public int QualityLevel
	{
		get
		{
			// -1 means no level has been saved; once SaveQualityLevel runs, the saved value is
			// always returned here.
			int value = PlayerPrefs.GetInt(kQualityModesQualityLevel, -1);
			if(value != -1)
			{
				return value;
			}

			// Presets must go from weakest to strongest: each passing preset overwrites value, and
			// the first failing one ends the walk. E.g. presets needing 0, 1280 and 2048 px on a
			// 1920 px screen yield the second preset's index.
			foreach(QualityPresetsByDeviceSpecs presetByDeviceSpecs in qualityPresets)
			{
				if(presetByDeviceSpecs.IsSafeToUse)
				{
					value = QualitySettings.names.FindIndex(x => x == presetByDeviceSpecs.qualityName);
				}
				else
				{
					break;
				}
			}

			if(value == -1)
			{
				Log.w("Can't find safe quality level");
				value = QualitySettings.GetQualityLevel();
			}

			Log.i("Using quality level: {0}", value);
			return value;
		}
	}

	public bool IsQualityLevelSafeToUse(int qualityLevel)
	{
		// Returns false for an index past the defined levels, or for a level that no preset names.
		if(qualityLevel >= QualitySettings.names.Length)
		{
			return false;
		}

		string qualityLevelName = QualitySettings.names[qualityLevel];

		foreach(QualityPresetsByDeviceSpecs preset in qualityPresets)
		{
			if(preset.qualityName == qualityLevelName)
			{
				return preset.IsSafeToUse;
			}
		}

		return false;
	}

	public bool IsPowerSaveMode
	{
		get
		{
			return PlayerPrefs.GetInt(kQualityModesPowerSave, 0) == 1;
		}
	}

	public void SaveQualityLevel(int level)
	{
		PlayerPrefs.SetInt(kQualityModesQualityLevel, level);
		PlayerPrefs.Save();
	}

	public void SavePowerSaveMode(bool enabled)
	{
		PlayerPrefs.SetInt(kQualityModesPowerSave, !enabled ? 0 : 1);
		PlayerPrefs.Save();
	}

	[Serializable]
	public class QualityPresetsByDeviceSpecs
	{
		public int minScreenSize;
		public int minMemorySize;

		public string qualityName;

		public bool IsSafeToUse
		{
			get
			{
				// Uses the larger side, so orientation doesn't matter; memory is SystemInfo's
				// figure in megabytes, and both minimums must hold.
				int maxScreenSize = Mathf.Max(Screen.width, Screen.height);

				bool safeScreenSize = maxScreenSize >= minScreenSize;
				bool safeMemorySize = SystemInfo.systemMemorySize >= minMemorySize;

				return safeScreenSize && safeMemorySize;
			}
		}
	}

	class Log : LogModule<LogModuleConfigs.Application> {}
}
