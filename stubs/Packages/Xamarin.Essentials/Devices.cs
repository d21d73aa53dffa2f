// Stand-in for Xamarin.Essentials (not served here): the device as seen on this machine. Browser, launcher and share
// print a line on the console, connectivity is Internet over WiFi unless a test sets it otherwise.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Model => Environment.MachineName;
        public static string Manufacturer => Environment.OSVersion.Platform.ToString();
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
    }

    // The app's version is the version of the program that runs it (the head).
    public static class AppInfo
    {
        static Version AppVersion => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version ?? new Version(1, 0);
        public static string VersionString => AppVersion.ToString(3);
        public static string BuildString => AppVersion.Revision.ToString();
    }

    // Every feature of this stand-in is on, experimental or not.
    public static class ExperimentalFeatures
    {
        public static void Enable(params string[] featureNames) { }
    }

    // Only needed by `using static Xamarin.Essentials.Permissions;` (the app asks permissions through Plugin.Permissions).
    public static class Permissions
    {
    }

    // The main thread is Xamarin.Forms' (the screen's): from it the action runs at once, from elsewhere it is queued there.
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Xamarin.Forms.Device.IsInvokeRequired)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }
    public enum BrowserTitleMode { Default, Show }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);
        public static Task OpenAsync(string uri, BrowserLaunchOptions options) => OpenAsync(new Uri(uri), options?.LaunchMode ?? default);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[navegador] " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => Browser.OpenAsync(uri, BrowserLaunchMode.External);
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(string text) => RequestAsync(new ShareTextRequest { Text = text });

        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine("[compartilhar] " + request.Text);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("[compartilhar] " + request.File?.FullPath);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown, None, Internet }
    public enum ConnectionProfile { Unknown, Cellular, WiFi }

    // Settable here so that a test or host can take the network away (e.g. NetworkAccess = NetworkAccess.None).
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; set; } = new[] { ConnectionProfile.WiFi };
    }
}
