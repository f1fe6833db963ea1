/*
 * Static access to the localized texts. The LocalizationSettings asset and the per-language text
 * sheets (JSON objects of key to text) come from the localization asset bundle once it is loaded,
 * and from Resources before that. SwitchLanguage drops the loaded texts, so the next Get reads the
 * new language's sheets. A key with no text gives the key itself.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public static class Language
{
    private class Log : LogModule<LogModuleConfigs.Language>
    { }

    private static LocalizationSettings settings_;
    private static LanguageCode currentLanguage;
    private static Dictionary<string, string> texts;
    private static bool? hieroglyphs;

    public static LocalizationSettings settings
    {
        get
        {
            if (settings_ == null)
            {
                settings_ = Load<LocalizationSettings>(LanguageSettings.GetSettingsAssetPath(true), LanguageSettings.GetSettingsAssetPath(false));
            }
            return settings_;
        }
    }

    /// <summary>
    /// Zero until a language is switched to.
    /// </summary>
    public static LanguageCode CurrentLanguage()
    {
        return currentLanguage;
    }

    /// <summary>
    /// Zero picks the default: the system language when the settings prefer it and it is
    /// available, otherwise the settings' default code.
    /// </summary>
    public static void SwitchLanguage(LanguageCode code)
    {
        if (code == 0)
        {
            code = DefaultLanguage();
        }

        if (code != currentLanguage)
        {
            Log.i("Switching language to {0}", code);
            currentLanguage = code;
            texts = null;
            hieroglyphs = null;
        }
    }

    public static string Get(string key)
    {
        string text;
        if (key != null && Texts.TryGetValue(key, out text))
        {
            return text;
        }

        Log.w("No text for key: {0}", key);
        return key;
    }

    public static bool Has(string key)
    {
        return key != null && Texts.ContainsKey(key);
    }

    /// <summary>
    /// Whether the language is written in CJK characters, judged by its own name text, e.g. the
    /// text of "Language_EN" while EN is current.
    /// </summary>
    public static bool IsHieroglyphs()
    {
        if (!hieroglyphs.HasValue)
        {
            hieroglyphs = false;
            foreach (var c in Get("Language_" + EffectiveLanguage()))
            {
                if ((c >= '\u2E80' && c <= '\u9FFF') || (c >= '\uAC00' && c <= '\uD7AF'))
                {
                    hieroglyphs = true;
                    break;
                }
            }
        }
        return hieroglyphs.Value;
    }

    private static LanguageCode EffectiveLanguage()
    {
        return currentLanguage != 0 ? currentLanguage : DefaultLanguage();
    }

    private static LanguageCode DefaultLanguage()
    {
        var system = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();
        foreach (var code in settings.availableLanguges)
        {
            if (settings.useSystemLanguagePerDefault && code.ToString() == system)
            {
                return code;
            }
        }
        return settings.defaultLangCode;
    }

    private static Dictionary<string, string> Texts
    {
        get
        {
            if (texts == null)
            {
                texts = new Dictionary<string, string>();
                var code = EffectiveLanguage();
                foreach (var sheet in settings.sheets)
                {
                    var asset = Load<TextAsset>(LanguageSettings.GetLanguageAssetPath(code, sheet, true), LanguageSettings.GetLanguageAssetPath(code, sheet, false));
                    Dictionary<string, string> sheetTexts;
                    if (asset == null || fsJsonSerializer.TryDeserialize(asset.text, out sheetTexts).Failed)
                    {
                        Log.e("Can't load texts of sheet {0} for {1}", sheet.title, code);
                        continue;
                    }

                    foreach (var pair in sheetTexts)
                    {
                        texts[pair.Key] = pair.Value;
                    }
                }
            }
            return texts;
        }
    }

    private static T Load<T>(string assetBundlePath, string resourcesPath) where T : Object
    {
        var bundles = AssetBundleAccessor.Instance;
        if (bundles != null && bundles.IsBundleLoaded(LanguageSettings.assetBundle))
        {
            return bundles.Load<T>(LanguageSettings.assetBundle, assetBundlePath);
        }
        return Resources.Load<T>(resourcesPath);
    }
}
