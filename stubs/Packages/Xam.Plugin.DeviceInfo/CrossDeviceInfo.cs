// Stand-in for Xam.Plugin.DeviceInfo (not served here): the device id, made once and kept in the app data folder.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new StoredDeviceInfo();

        class StoredDeviceInfo : IDeviceInfo
        {
            public string Id
            {
                get
                {
                    // The plugin reads the platform's own device id. This stub makes a random
                    // 16-character id and keeps it in Preferences.
                    var id = Xamarin.Essentials.Preferences.Get("DeviceInfo.Id", null);
                    if (id == null)
                        Xamarin.Essentials.Preferences.Set("DeviceInfo.Id", id = Guid.NewGuid().ToString("N").Substring(0, 16));
                    return id;
                }
            }
        }
    }
}
