// Stand-in for the game engine's runtime services (Time, Input, KeyCode, PlayerPrefs, Application):
// the example sets the time and the keys each frame; PlayerPrefs keeps its values in memory and in
// one file; Application records what was asked of it and opens and quits nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1.0f;
    }

    public enum KeyCode { Escape, Home, Menu }

    public static class Input
    {
        public static HashSet<KeyCode> keys_down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keys_down.Contains(key);
    }

    /// <summary>
    /// Values by key and kind. Save writes them to the file at path, which the first read after
    /// path is set loads, so a new start keeps what was saved.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string _path = "playerprefs.txt";
        private static Dictionary<string, object> _values;

        public static string path
        {
            get => _path;
            set
            {
                _path = value;
                _values = null;
            }
        }

        private static Dictionary<string, object> Values => _values ??= Load();

        private static Dictionary<string, object> Load()
        {
            var values = new Dictionary<string, object>();
            foreach (string[] part in (File.Exists(_path) ? File.ReadAllLines(_path) : new string[0]).Select(l => l.Split('\t')).Where(p => p.Length == 3))
            {
                values[part[0]] = part[1] == "int" ? int.Parse(part[2], CultureInfo.InvariantCulture) : (object)float.Parse(part[2], CultureInfo.InvariantCulture);
            }
            return values;
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key) => Values.TryGetValue(key, out object v) && v is int i ? i : 0;

        public static float GetFloat(string key) => Values.TryGetValue(key, out object v) && v is float f ? f : 0.0f;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void DeleteAll() => Values.Clear();

        public static void Save() => File.WriteAllLines(_path, Values.Select(p =>
            p.Key + "\t" + (p.Value is int ? "int" : "float") + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// LoadLevel records the scene asked for; the example loads it at the end of the frame and sets
    /// loadedLevelName. levels is the build's scene list, which gives the indexes.
    /// </summary>
    public static class Application
    {
        public static string[] levels = new string[0];
        public static string loadedLevelName;
        public static string level_requested;
        public static List<string> urls_opened = new List<string>();
        public static bool is_quit;

        public static int loadedLevel => Array.IndexOf(levels, loadedLevelName);

        public static void LoadLevel(string name) => level_requested = name;

        public static void LoadLevel(int index) => level_requested = levels[index];

        public static void OpenURL(string url) => urls_opened.Add(url);

        public static void Quit() => is_quit = true;
    }
}
