// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (not served here): events and error reports are appended
// to appcenter.log in the app data folder instead of being sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Start ignores the app secret, and TrackError drops its properties, which App Center would
    /// send with the report.
    /// </summary>
    public static class AppCenter
    {
        static readonly object gate = new object();

        public static void Start(string appSecret, params Type[] services) =>
            Log("start " + string.Join(", ", services.Select(s => s.Name)));

        internal static void Log(string text)
        {
            lock (gate)
                File.AppendAllText(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "appcenter.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Log("evento " + name + (properties == null ? "" : " " + string.Join("; ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Log("erro " + exception);
    }
}
