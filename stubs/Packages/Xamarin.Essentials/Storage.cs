// Stand-in for Xamarin.Essentials (not served here): FileSystem, Preferences, SecureStorage and VersionTracking,
// kept as JSON files in the app data folder ($ELDAVO_DADOS, else LocalApplicationData/Eldavo.RalveNix).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("ELDAVO_DADOS");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Eldavo.RalveNix");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// The cache folder sits inside the app data folder here, unlike Xamarin.Essentials, where
        /// CacheDirectory is the platform's own cache location, kept apart from AppDataDirectory.
        /// </summary>
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    // One JSON object of string values per file in the app data folder; read and written on each call.
    internal static class JsonStore
    {
        static readonly object gate = new object();

        public static string Get(string file, string key)
        {
            lock (gate)
                return Read(file).TryGetValue(key, out var v) ? v : null;
        }

        public static void Change(string file, Action<Dictionary<string, string>> change)
        {
            lock (gate)
            {
                var data = Read(file);
                change(data);
                var path = Path.Combine(FileSystem.AppDataDirectory, file);
                File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(path + ".tmp", path, true);
            }
        }

        static Dictionary<string, string> Read(string file)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, file);
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }
    }

    public static class Preferences
    {
        const string File = "preferences.json";

        public static bool ContainsKey(string key) => JsonStore.Get(File, key) != null;
        public static void Remove(string key) => JsonStore.Change(File, d => d.Remove(key));

        public static string Get(string key, string defaultValue) => JsonStore.Get(File, key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => bool.TryParse(JsonStore.Get(File, key), out var v) ? v : defaultValue;
        public static int Get(string key, int defaultValue) =>
            int.TryParse(JsonStore.Get(File, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue) =>
            long.TryParse(JsonStore.Get(File, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? DateTime.FromBinary(v) : defaultValue;

        public static void Set(string key, string value) => Put(key, value);
        public static void Set(string key, bool value) => Put(key, value.ToString());
        public static void Set(string key, int value) => Put(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Put(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        // As on a phone, setting null removes the key.
        static void Put(string key, string value) => JsonStore.Change(File, d => { if (value == null) d.Remove(key); else d[key] = value; });
    }

    /// <summary>
    /// Values are stored as plain text in a JSON file in the app data folder, unlike
    /// Xamarin.Essentials, which encrypts them with the Android Keystore or the iOS Keychain.
    /// </summary>
    public static class SecureStorage
    {
        const string File = "securestorage.json";

        public static Task<string> GetAsync(string key) => Task.FromResult(JsonStore.Get(File, key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            JsonStore.Change(File, d => d[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            JsonStore.Change(File, d => removed = d.Remove(key));
            return removed;
        }
    }

    // The builds seen so far are kept in the preferences; the history is read again when the data folder changes.
    public static class VersionTracking
    {
        const string Key = "VersionTracking.Builds";
        static readonly object gate = new object();
        static string folder;
        static List<string> builds;
        static bool firstLaunchForBuild;

        public static void Track() => Load();

        public static bool IsFirstLaunchForCurrentBuild { get { Load(); return firstLaunchForBuild; } }
        public static string CurrentBuild => AppInfo.BuildString;
        public static string PreviousBuild
        {
            get
            {
                Load();
                var i = builds.LastIndexOf(CurrentBuild);
                return i > 0 ? builds[i - 1] : null;
            }
        }

        static void Load()
        {
            lock (gate)
            {
                if (folder == FileSystem.AppDataDirectory)
                    return;
                folder = FileSystem.AppDataDirectory;
                builds = (Preferences.Get(Key, null) ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
                firstLaunchForBuild = !builds.Contains(CurrentBuild);
                if (firstLaunchForBuild)
                {
                    builds.Add(CurrentBuild);
                    Preferences.Set(Key, string.Join("|", builds));
                }
            }
        }
    }
}
