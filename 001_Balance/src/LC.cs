/*
 * Resolves a key to text by checking a per-language local.ini file first and falling back to
 * Language.Get when the file or key gives nothing. The file is loaded by the static constructor
 * and reloaded whenever Language reports a different current language. The overload with arguments
 * formats whichever text was found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class LC
{
    static LanguageCode currentLanguage;
    static Dictionary<string, string> entryKeys;

    static LC()
    {
        PrepareLocal();
    }

    /// <summary>
    /// Each line containing '=' is split only at its first '=', so "title = A=B" gives key "title"
    /// and text "A=B"; lines like "=x" or "key=" yield one piece and are skipped, and a repeated
    /// key keeps its last value.
    /// </summary>
    static Dictionary<string, string> LoadTranslations(string path)
    {
        Dictionary<string, string> translations = new Dictionary<string, string>();

        var textLines = File.ReadAllLines(path, Encoding.UTF8);
        for (var i = 0; i < textLines.Length; i++)
        {
            if (textLines[i].Contains("="))
            {
                var keyData = textLines[i].Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (keyData.Length > 1)
                {
                    var key = keyData[0].Trim();
                    var text = keyData[1].Trim();

                    // The literal two characters "/n" in a file stand for a line break.
                    translations[key] = text.Replace("/n", Environment.NewLine);
                }
            }
        }
        
        return translations;
    }

    static string GDocsLocalization(string key)
    {
        if (currentLanguage != Language.CurrentLanguage())
        {
            PrepareLocal();
        }
        
        // A null table means no file exists for the language, and the empty result makes callers
        // fall back to Language.
        if (entryKeys == null)
        {
            return string.Empty;
        }

        string loc;
        if (entryKeys.TryGetValue(key, out loc))
        {
            return loc;
        }

        return string.Empty;
    }

    static void PrepareLocal()
    {
        currentLanguage = Language.CurrentLanguage();
        // Zero means no language is set, so the settings default is used instead.
        if (currentLanguage == 0)
        {
            currentLanguage = Language.settings.defaultLangCode;
        }

        // For EN this resolves to "data/translations/en/" and then the file local.ini inside it.
        var path = string.Format("data/translations/{0}/", currentLanguage.ToString().ToLower());
        var localPath = Path.Combine(PathUtils.GetPath(path), "local.ini");
        if (File.Exists(localPath))
        {
            entryKeys = LoadTranslations(localPath);
        }
        else
        {
            entryKeys = null;
        }
    }

    public static string T(string key)
    {
        var googleLocalization = GDocsLocalization(key);
        // An empty translation counts as missing, so the fallback lookup is used.
        if (!string.IsNullOrEmpty(googleLocalization))
        {
            return googleLocalization;
        }

        return Language.Get(key);
    }

    public static bool HasKey(string key)
    {
        return !string.IsNullOrEmpty(GDocsLocalization(key)) ||
                       Language.Has(key);
    }

    public static string T(string key, params object[] args)
    {
        var googleLocalization = GDocsLocalization(key);
        return string.Format(!string.IsNullOrEmpty(googleLocalization) ? googleLocalization : Language.Get(key), args);
    }
}
