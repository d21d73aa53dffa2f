// Stand-in for Xamarin.Essentials.Interfaces (not served here): the injectable interfaces over the Essentials statics
// and their implementations, which forward to the statics.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Fewer members than the real IPreferences: no Clear, no sharedName overloads and no long,
    /// double or float Get and Set.
    /// </summary>
    public interface IPreferences
    {
        bool ContainsKey(string key);
        void Remove(string key);
        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        DateTime Get(string key, DateTime defaultValue);
        void Set(string key, string value);
        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, DateTime value);
    }

    /// <summary>
    /// The real ISecureStorage also has RemoveAll.
    /// </summary>
    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);
        Task SetAsync(string key, string value);
        bool Remove(string key);
    }

    /// <summary>
    /// The real IConnectivity also raises ConnectivityChanged; this one has no event.
    /// </summary>
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    /// <summary>
    /// The real IFileSystem also has CacheDirectory and OpenAppPackageFileAsync.
    /// </summary>
    public interface IFileSystem
    {
        string AppDataDirectory { get; }
    }

    public interface IShare
    {
        Task RequestAsync(string text);
        Task RequestAsync(ShareTextRequest request);
        Task RequestAsync(ShareFileRequest request);
    }

    public interface IBrowser
    {
        Task OpenAsync(string uri, BrowserLaunchOptions options);
        Task OpenAsync(Uri uri, BrowserLaunchMode launchMode);
    }

    /// <summary>
    /// The real IVersionTracking also has Track, IsFirstLaunchEver and the version properties and
    /// histories.
    /// </summary>
    public interface IVersionTracking
    {
        string CurrentBuild { get; }
        string PreviousBuild { get; }
    }
}

namespace Xamarin.Essentials.Implementation
{
    public class PreferencesImplementation : IPreferences
    {
        public bool ContainsKey(string key) => Preferences.ContainsKey(key);
        public void Remove(string key) => Preferences.Remove(key);
        public string Get(string key, string defaultValue) => Preferences.Get(key, defaultValue);
        public bool Get(string key, bool defaultValue) => Preferences.Get(key, defaultValue);
        public int Get(string key, int defaultValue) => Preferences.Get(key, defaultValue);
        public DateTime Get(string key, DateTime defaultValue) => Preferences.Get(key, defaultValue);
        public void Set(string key, string value) => Preferences.Set(key, value);
        public void Set(string key, bool value) => Preferences.Set(key, value);
        public void Set(string key, int value) => Preferences.Set(key, value);
        public void Set(string key, DateTime value) => Preferences.Set(key, value);
    }

    public class SecureStorageImplementation : ISecureStorage
    {
        public Task<string> GetAsync(string key) => SecureStorage.GetAsync(key);
        public Task SetAsync(string key, string value) => SecureStorage.SetAsync(key, value);
        public bool Remove(string key) => SecureStorage.Remove(key);
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Connectivity.ConnectionProfiles;
    }

    public class FileSystemImplementation : IFileSystem
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;
    }

    public class ShareImplementation : IShare
    {
        public Task RequestAsync(string text) => Share.RequestAsync(text);
        public Task RequestAsync(ShareTextRequest request) => Share.RequestAsync(request);
        public Task RequestAsync(ShareFileRequest request) => Share.RequestAsync(request);
    }

    public class BrowserImplementation : IBrowser
    {
        public Task OpenAsync(string uri, BrowserLaunchOptions options) => Browser.OpenAsync(uri, options);
        public Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Browser.OpenAsync(uri, launchMode);
    }

    public class VersionTrackingImplementation : IVersionTracking
    {
        public string CurrentBuild => VersionTracking.CurrentBuild;
        public string PreviousBuild => VersionTracking.PreviousBuild;
    }
}
