// Stand-in for the Unity engine: PlayerPrefs kept in a text file (PLAYERPREFS_FILE, default playerprefs.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    // File format: one `key<TAB>int|float|string<TAB>value` a line; backslash, tab and newline escaped.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p != "" ? p : "playerprefs.txt";

        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return data;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var p = line.Split('\t');
                    if (p.Length != 3) continue;
                    data[Regex.Unescape(p[0])] = p[1] switch
                    {
                        "int" => int.Parse(p[2], Inv),
                        "float" => float.Parse(p[2], Inv),
                        _ => Regex.Unescape(p[2])
                    };
                }
                return data;
            }
        }

        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => Data[key] = value;

        public static void Save()
        {
            if (data == null) return;
            File.WriteAllLines(FilePath, data.Select(kv => Esc(kv.Key) + "\t" + kv.Value switch
            {
                int i => "int\t" + i.ToString(Inv),
                float f => "float\t" + f.ToString("R", Inv),
                _ => "string\t" + Esc((string)kv.Value)
            }));
        }

        // Forgets what is in memory; the file is read again at next use.
        internal static void Forget() => data = null;
    }
}
