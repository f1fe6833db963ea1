/*
 * Holds the localization configuration: a log config for the language module, helpers that build
 * asset paths, and the settings object with text sheets, available languages and default codes.
 * Asset-bundle paths are full project paths with file extensions, while the other form is a
 * Resources-relative path without an extension. Language codes from strings are mapped to enum
 * values by name.
 */
using UnityEngine;
using FullInspector;
using System;

namespace LogModuleConfigs
{
    public class Language : LogModuleConfig<Language>
    { }
}

public static class LanguageSettings
{
    public const string assetBundle = "localization_Languages";
    public const string basePath = "Assets/ArtResources/BuiltIn/localization_/Languages";

    public static string GetSettingsAssetPath(bool fromAssetBundle)
    {
        // The non-bundle form has no extension, as Resources paths do.
        return fromAssetBundle ? $"{basePath}/Resources/Languages/LocalizationSettings.asset" : $"Languages/LocalizationSettings";
    }

    public static string GetLanguageAssetPath(LanguageCode languageCode, LocalizationSettings.Sheet sheet, bool fromAssetBundle)
    {
        // For EN and a sheet titled "Main" this gives "Languages/Texts/EN_Main", or the full base
        // path ending in "EN_Main.json" from a bundle.
        return fromAssetBundle ? $"{basePath}/Resources/Languages/Texts/{languageCode}_{sheet.title}.json" : $"Languages/Texts/{languageCode}_{sheet.title}";
    }
}

public class LocalizationSettings : BaseScriptableObject
{
    private class Log : LogModule<LogModuleConfigs.Language>
    { }
    
    public class Sheet
    {
        public string title;
        public string url;
    }

    public const LanguageCode kDefaultLanguageCode = LanguageCode.EN;

    public Sheet[] sheets;
    public LanguageCode[] availableLanguges;
    public bool useSystemLanguagePerDefault = true;
    [HideInInspector]
    public LanguageCode inEditorLangCode = LanguageCode.EN;
    public LanguageCode defaultLangCode = LanguageCode.EN;

    /// <summary>
    /// The input is upper-cased and compared with enum names, so "en" finds EN; an unknown code is
    /// logged and gives EN, not defaultLangCode.
    /// </summary>
    public static LanguageCode GetLanguageEnum(string langCode)
    {
        langCode = langCode.ToUpper();
        foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
        {
            if (code.ToString() == langCode)
            {
                return code;
            }
        }
        Log.e("There is no language with code: {0}", langCode);

        return LanguageCode.EN;
    }
}
