/*
 * Plain holder for an app's store version, name and store URL.
 */
namespace Eldavo.RalveNix.Core.Store
{
    public class AppStoreInfo
    {
        public string StoreVersion { get; set; }

        public string AppName { get; set; }

        public string StoreUrl { get; set; }
    }
}
