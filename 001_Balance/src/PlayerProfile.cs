using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;


/// <summary>
/// Static facade over PlayerPrefs; every getter falls back to a default when the key is absent, and
/// most setters persist first and then apply the value to the running game.
/// </summary>
public static class PlayerProfile
{
	/// <summary>
	/// Enum member names are part of the stored PlayerPrefs key names ("Minimap_primary"), so
	/// renaming a member orphans the saved binding.
	/// </summary>
	public enum Keys
	{
		Minimap, Inventory, Menu, Tools, Log, Pause,
	    RotateLeft, RotateRight, ScrollUp, ScrollDown, ScrollLeft, ScrollRight,
        Hero1, Hero2, Hero3, NextHero, CenterCharacter,
	}

	/// <summary>
	/// Member names are used as PlayerPrefs keys via ToString(); renaming one resets that setting
	/// for existing players.
	/// </summary>
	public enum Settings
	{
		FirstLaunch,Resolution, Brightness, Graphics, FullScreen, Music, Sound, Language, GamesStarted, CustomCursor, fpsSettings, Unlock3rdPersonage,ResolutionWidth,ResolutionHeight
	}

	const float defaultBrightness = 0.5f;
	const float defaultSound = 1f;
	const float defaultMusic = 1f;
	const int defaultFullScreen = 1;
	const int defaultCustomCursor = 1;
    const int defaultLimitFps = 0;
    const int defaultUnlock3rdPersonage = 0;

	/// <summary>
	/// A binding with up to two keys; secondary is KeyCode.None when only one key is bound.
	/// </summary>
	public class TwoKeyCode
    {
        const string primaryName = "_primary";
        const string secondaryName = "_secondary";

		public TwoKeyCode()
		{ }

        private TwoKeyCode(KeyCode primary, KeyCode secondary = KeyCode.None)
        {
            this.primary = primary;
            this.secondary = secondary;
        }

        static readonly Dictionary<Keys, TwoKeyCode> defaultKeys = new Dictionary<Keys, TwoKeyCode>()
        {
        	{Keys.Minimap,  new TwoKeyCode(KeyCode.M)},
        	{Keys.Inventory,  new TwoKeyCode(KeyCode.I)},
        	{Keys.Menu,  new TwoKeyCode(KeyCode.P)},
        	{Keys.Tools ,  new TwoKeyCode(KeyCode.T)},
        	{Keys.Log ,  new TwoKeyCode(KeyCode.L)},
        	{Keys.Pause , new TwoKeyCode(KeyCode.Space)},
        	
        	{Keys.RotateLeft, new TwoKeyCode(KeyCode.Q)},
        	{Keys.RotateRight, new TwoKeyCode(KeyCode.E)},


            {Keys.ScrollUp, new TwoKeyCode(KeyCode.W, KeyCode.UpArrow)},
        	{Keys.ScrollDown, new TwoKeyCode(KeyCode.S , KeyCode.DownArrow)},
        	{Keys.ScrollLeft, new TwoKeyCode(KeyCode.A , KeyCode.LeftArrow)},
        	{Keys.ScrollRight, new TwoKeyCode(KeyCode.D , KeyCode.RightArrow)},

        	{Keys.Hero1, new TwoKeyCode(KeyCode.Alpha1)},
        	{Keys.Hero2, new TwoKeyCode(KeyCode.Alpha2)},
        	{Keys.Hero3, new TwoKeyCode(KeyCode.Alpha3)},
        	{Keys.NextHero, new TwoKeyCode(KeyCode.Tab)},
			{Keys.CenterCharacter, new TwoKeyCode (KeyCode.C) },
        };

        public KeyCode primary;
        public KeyCode secondary;

        public void Save(Keys key)
        {
            PlayerPrefs.SetInt(key + primaryName, (int)primary);
        	PlayerPrefs.SetInt(key + secondaryName, (int)secondary);
        }

        /// <summary>
        /// Returns null for a Keys member with no entry in defaultKeys, so adding an enum member
        /// without a default makes GetKeys hold a null for it.
        /// </summary>
        public static TwoKeyCode Load(Keys key)
        {
            if (!defaultKeys.ContainsKey(key))
                return null;

        	var primaryKeyName = key + primaryName;
        	var secondaryKeyName = key + secondaryName;
            var primaryKey = (KeyCode)PlayerPrefs.GetInt(primaryKeyName, (int)defaultKeys[key].primary);
            var secondaryKey = (KeyCode)PlayerPrefs.GetInt(secondaryKeyName, (int)defaultKeys[key].secondary);
            return new TwoKeyCode(primaryKey, secondaryKey);
		}

		/// <summary>
		/// Deleting both keys makes the next Load fall back to defaultKeys.
		/// </summary>
		public static void Reset(Keys key)
		{
            PlayerPrefs.DeleteKey(key + primaryName);
			PlayerPrefs.DeleteKey(key + secondaryName);
		}
    }

    static Action<LocalizedThing> changeLanguage;


	/// <summary>
	/// Counts launches in the FirstLaunch key: the first run stores 0 and each later run increments
	/// it, which is what FirstLaunch reads.
	/// </summary>
	static PlayerProfile()
	{
        var key = Settings.FirstLaunch.ToString();
        if (PlayerPrefs.HasKey(key))
        {
            int value = PlayerPrefs.GetInt(key);
            PlayerPrefs.SetInt(key, ++value);
        }
        else
        {
            PlayerPrefs.SetInt(key, 0);
        }
	}

    public static int GamesStarted
    {
        get
        {
            return PlayerPrefs.GetInt(Settings.GamesStarted.ToString(), 0);
        }
        set
        {
            PlayerPrefs.SetInt(Settings.GamesStarted.ToString(), value);
        }
    }

	/// <summary>
	/// True only while the launch counter is still 0, i.e. during the very first run.
	/// </summary>
	public static bool FirstLaunch
	{
		get 
		{
			return PlayerPrefs.GetInt(Settings.FirstLaunch.ToString()) == 0;
		}
	}

	/// <summary>
	/// Defaults to the monitor's current resolution until SetResolution(int, int) has stored one.
	/// </summary>
	public static int ResolutionWidth
	{
		get
		{
			return PlayerPrefs.GetInt(Settings.ResolutionWidth.ToString(), Screen.currentResolution.width) ;
		}
	}

	public static int ResolutionHeight
	{
		get
		{ 
			return PlayerPrefs.GetInt(Settings.ResolutionHeight.ToString(), Screen.currentResolution.height);
		}
	}

    public static int Quality
    {
        get
        {
            return PlayerPrefs.GetInt(Settings.Graphics.ToString(), QualitySettings.GetQualityLevel());
        }
        set
        {
            PlayerPrefs.SetInt(Settings.Graphics.ToString(), value);
            SetQuality(value);
        }
    }


    public static float Brightness
    {
        get
        {   
            return PlayerPrefs.GetFloat(Settings.Brightness.ToString(), defaultBrightness);
        }
        set
        {
            PlayerPrefs.SetFloat(Settings.Brightness.ToString(), value);
        }
    }

    public static bool FullScreen
    {
        get
        {
            // Defaults to the current Screen.fullScreen state when nothing is stored.
            return PlayerPrefs.GetInt(Settings.FullScreen.ToString(), !Screen.fullScreen ? 0 : 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(Settings.FullScreen.ToString(), value ? 1 : 0);
            SetResolution(value);
        }
    }

    public static bool CustomCursor
    {
        get
        {
            return PlayerPrefs.GetInt(Settings.CustomCursor.ToString(), defaultCustomCursor) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(Settings.CustomCursor.ToString(), value ? 1 : 0);
            // Re-applies the cursor only when the default cursor is active; otherwise the new
            // value takes effect the next time CursorSetter falls back to the default.
            if (CursorSetter.isDefault)
                CursorSetter.DefaultCursor();
        }
    }
    public static int FPSSettings
    {
        get
        {
            return PlayerPrefs.GetInt(Settings.fpsSettings.ToString(), defaultLimitFps);
        }

        set
        {
            PlayerPrefs.SetInt(Settings.fpsSettings.ToString(), value);
            // 0 = uncapped with no vsync, 1 = vsync every frame, 2 = capped at 30 fps; any other
            // value is stored but changes nothing.
            switch (value)
            {
                case 0:
                    Application.targetFrameRate = -1;
                    QualitySettings.vSyncCount = 0;
                    break;
                case 1:
                    Application.targetFrameRate = -1;
                    QualitySettings.vSyncCount = 1;
                    break;
                case 2:
                    Application.targetFrameRate = 30;
                    QualitySettings.vSyncCount = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads back what was set; a fresh profile reports false.
    /// </summary>
    public static bool ShownUnlock3rdPersonage
    {
        get
        {
            return PlayerPrefs.GetInt(Settings.Unlock3rdPersonage.ToString(), defaultUnlock3rdPersonage) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(Settings.Unlock3rdPersonage.ToString(), value ? 1 : 0);
        }
    }

    public static float Music
    {
        get
        {
            return PlayerPrefs.GetFloat(Settings.Music.ToString(), defaultMusic);
        }
        set
        {
            PlayerPrefs.SetFloat(Settings.Music.ToString(), value);
            SetMusic(value);
        }
    }

    public static float Sound
    {
        get
        {
            return PlayerPrefs.GetFloat(Settings.Sound.ToString(), defaultSound);
        }
        set
        {
            PlayerPrefs.SetFloat(Settings.Sound.ToString(), value);
            SetSound(value);
        }
    }

    public static LanguageCode LangCode
    {
        get
        {
            // Without a stored value, falls back to the language Language reports as current.
            return (LanguageCode) PlayerPrefs.GetInt (Settings.Language.ToString (), (int) Language.CurrentLanguage ());
        }
        
        set
        {
            PlayerPrefs.SetInt (Settings.Language.ToString (), (int)value);
			SetLanguage (value);
        }
    }

    public static void SetResolution(int width, int height)
    {        
        PlayerPrefs.SetInt(Settings.ResolutionWidth.ToString(), width);
        PlayerPrefs.SetInt(Settings.ResolutionHeight.ToString(), height);

        // Reads back through the properties, so this applies the values just stored together with
        // the saved full-screen flag.
        Screen.SetResolution(ResolutionWidth, ResolutionHeight, FullScreen);
    }

    private static void SetResolution(bool value)
    {
        Screen.fullScreen = value;
    }

    private static void SetQuality(int value)
    {
        QualitySettings.SetQualityLevel(value);
    }

    private static void SetFPSSettings(int value)
    {
        FPSSettings = value;
    }
    
    private static void SetMusic(float value)
    {
        MusicManager.Instance.SetMusicVolume(value);        
    }

    private static void SetSound(float value)
    {
        MusicManager.Instance.SetSoundVolume(value);
    }

    private static void SetLanguage(LanguageCode value)
    {
        Language.SwitchLanguage(value);
        // Walks every LocalizedThing in the scene, so already spawned text picks up the new
        // language immediately.
        GameObject.FindObjectsOfType<LocalizedThing>().ForEach(tt => tt.RefreshLocalization());
    }
 

    /// <summary>
    /// Order matters: resolution is set first, then full-screen is forced again from the stored
    /// flag. SetFPSSettings goes through the property setter, so it also rewrites the stored value.
    /// </summary>
    public static void ApplyPlayerSettings()
	{
        SetResolution(ResolutionWidth, ResolutionHeight);
        SetResolution(FullScreen);
		SetQuality(Quality);
        SetFPSSettings(FPSSettings);
		SetMusic (Music);
		SetSound (Sound);
        SetLanguage(LangCode);
	}


	/// <summary>
	/// One entry per Keys member, built from saved values or defaults; callers edit these copies
	/// and persist them with TwoKeyCode.Save.
	/// </summary>
	public static Dictionary<Keys, TwoKeyCode> GetKeys()
	{
		var keys = new Dictionary<Keys, TwoKeyCode>();
        foreach (var type in Enum.GetValues(typeof(Keys)))
        {
            var key = (Keys)type;
            keys[key] = TwoKeyCode.Load(key);
        }

        return keys;
	}


	public static void ResetKeys()
	{
		foreach(var type in Enum.GetValues (typeof(Keys)))
		{
			TwoKeyCode.Reset ((Keys)type);
		}
	}

}
