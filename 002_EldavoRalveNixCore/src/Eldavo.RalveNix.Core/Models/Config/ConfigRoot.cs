/*
 * Top-level settings object whose constructor creates all three sections, so a new instance has no
 * null section.
 */
namespace Eldavo.RalveNix.Core.Models.Config
{
    public class ConfigRoot
    {
        public ConfigRoot()
        {
            Api = new ApiConfig();
            AppCenter = new AppCenterConfig();
            AppRating = new AppRating();
        }

        public ApiConfig Api { get; set; }
        public AppCenterConfig AppCenter { get; set; }
        public AppRating AppRating { get; set; }
    }
}
