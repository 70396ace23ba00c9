// A plain stand-in for the few members of Unity's engine that the timers call; not the engine.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public static class Time
    {
        // Seconds since the last frame; set by whoever plays the engine.
        public static float deltaTime;
    }

    public static class PlayerPrefs
    {
        // Saved as key=value lines in PlayerPrefs.txt in the current folder, read back on first use.
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, string> _values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FileName))
                    {
                        foreach (var line in File.ReadAllLines(FileName))
                        {
                            var i = line.IndexOf('=');
                            _values[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                    }
                }
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            File.WriteAllLines(FileName, Values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
