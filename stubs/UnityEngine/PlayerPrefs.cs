// Part of the engine stand-in: PlayerPrefs, kept in one file in Application.persistentDataPath,
// read at first use and written by Save() (and by the host when the game ends).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        // One "kind<TAB>key<TAB>value" line per key; kind is i, f or s.
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var f = line.Split('\t');
                            if (f.Length != 3)
                                continue;
                            string key = Unescape(f[1]);
                            if (f[0] == "i")
                                values[key] = int.Parse(f[2], CultureInfo.InvariantCulture);
                            else if (f[0] == "f")
                                values[key] = float.Parse(f[2], CultureInfo.InvariantCulture);
                            else
                                values[key] = Unescape(f[2]);
                        }
                    }
                }
                return values;
            }
        }

        internal static void Unload() => values = null;

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Value switch
            {
                int i => "i\t" + Escape(p.Key) + "\t" + i.ToString(CultureInfo.InvariantCulture),
                float f => "f\t" + Escape(p.Key) + "\t" + f.ToString("R", CultureInfo.InvariantCulture),
                _ => "s\t" + Escape(p.Key) + "\t" + Escape((string)p.Value),
            }));
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        static string Unescape(string s) =>
            Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
    }
}
