// A plain stand-in of the engine, not the engine: preferences kept in a file, JSON, the Resources
// folder on disk and a download through HttpClient, with only the members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values live in memory and last across runs once Save writes them to a file; the file is
    /// read when the class is first used.
    /// </summary>
    public static class PlayerPrefs
    {
        static string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int result;
            return HasKey(key) && int.TryParse(values[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            float result;
            return HasKey(key) && float.TryParse(values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return HasKey(key) ? values[key] : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        public static void Save()
        {
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        internal TextAsset(string text)
        {
            this.text = text;
        }
    }

    /// <summary>
    /// Reads the Resources folder beside the program; paths have no extension. Texts load as
    /// TextAsset and WAV files as AudioClip.
    /// </summary>
    public static class Resources
    {
        static string Root(string path)
        {
            return Path.Combine(AppContext.BaseDirectory, "Resources", path);
        }

        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.GetDirectoryName(Root(path));
            if (!Directory.Exists(folder))
                return null;
            foreach (var file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var result = new List<T>();
            if (Directory.Exists(Root(path)))
            {
                var files = Directory.GetFiles(Root(path), "*.wav");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                    result.Add(AudioClip.FromWav(file) as T);
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Downloads the URL through HttpClient when made, so it is done at once.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        public string url { get; private set; }
        public string text { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }

        public WWW(string url)
        {
            this.url = url;
            try
            {
                text = client.GetStringAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public void Dispose()
        {
        }
    }
}
