// Stand-in for UnityEngine.PlayerPrefs: player settings kept in the file
// <Application.persistentDataPath>/PlayerPrefs.txt, read on first use and written by Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3)
                                continue;
                            string key = Unescape(parts[1]), value = Unescape(parts[2]);
                            values[key] = parts[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                                : parts[0] == "f" ? (object)float.Parse(value, CultureInfo.InvariantCulture) : value;
                        }
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object value) && value is float number ? number : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            if (values == null)
                return;
            // Nothing else in this class writes the file, whereas Unity also saves player
            // preferences by itself when the application quits.
            File.WriteAllLines(FilePath, values.Select(pair =>
                (pair.Value is int ? "i" : pair.Value is float ? "f" : "s") + "\t" + Escape(pair.Key) + "\t" +
                Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))));
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string text)
        {
            var result = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }
    }
}
