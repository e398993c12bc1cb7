// A stand-in for Unity (the engine can't run here): logging, assets from a resources folder on
// disk, JSON, PlayerPrefs and the application's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public sealed class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; internal set; }
    }

    public sealed class Font : Object { }

    public static class Resources
    {
        /// <summary>The resources folder on disk; the player sets it.</summary>
        internal static string Root = "";

        /// <summary>A path below the resources folder, without its extension; null when there is no such file.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (!Directory.Exists(folder)) return null;
            string Find(params string[] extensions) => Directory.GetFiles(folder, name + ".*").OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => extensions.Length == 0 ? !f.EndsWith(".meta") : extensions.Contains(Path.GetExtension(f).ToLowerInvariant()));

            if (typeof(T) == typeof(TextAsset))
            {
                string file = Find();
                return file == null ? null : (T)(Object)new TextAsset(File.ReadAllText(file)) { name = name };
            }
            if (typeof(T) == typeof(Sprite))
            {
                string file = Find(".png");
                if (file == null) return null;
                // A PNG's width and height stand big-endian in its IHDR chunk, from byte 16.
                byte[] head = new byte[24];
                using (var stream = File.OpenRead(file)) stream.ReadExactly(head, 0, head.Length);
                int Read(int at) => head[at] << 24 | head[at + 1] << 16 | head[at + 2] << 8 | head[at + 3];
                return (T)(Object)new Sprite { name = name, rect = new Rect(0, 0, Read(16), Read(20)) };
            }
            if (typeof(T) == typeof(Font))
                return Find(".ttf") == null ? null : (T)(Object)new Font { name = name };
            return null;
        }

        /// <summary>The engine's own assets; of those the UI asks only for its font.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
            => typeof(T) == typeof(Font) ? (T)(Object)new Font { name = path } : null;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = "";

        /// <summary>Ends the player.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        internal static bool QuitRequested;
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        /// <summary>The stand-in has no device id to give.</summary>
        public static string deviceUniqueIdentifier => unsupportedIdentifier;
    }

    /// <summary>Kept in a file in the data folder, written by Save() and when the player quits.</summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Current
        {
            get
            {
                if (_store == null)
                    _store = File.Exists(FilePath) ? JsonUtility.FromJson<Store>(File.ReadAllText(FilePath)) : new Store();
                return _store;
            }
        }

        internal static void Forget() => _store = null;

        public static int GetInt(string key, int defaultValue = 0) => Current.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Current.strings.Remove(key); Current.ints[key] = value; }
        public static string GetString(string key, string defaultValue = "") => Current.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) { Current.ints.Remove(key); Current.strings[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonUtility.ToJson(Current));
        }
    }
}
