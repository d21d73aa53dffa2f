/*
 * Holds the Key value of ConfigRoot's AppCenter section.
 */
namespace Eldavo.RalveNix.Core.Models.Config
{
    public class AppCenterConfig
    {
        public string Key { get; set; }
    }
}
