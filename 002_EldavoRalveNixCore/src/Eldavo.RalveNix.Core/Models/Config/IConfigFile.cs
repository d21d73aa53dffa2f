/*
 * Holder of a readable and writable ConfigRoot configuration object.
 */
namespace Eldavo.RalveNix.Core.Models.Config
{
    public interface IConfigFile
    {
        ConfigRoot ConfigRoot { get; set; }

    }
}
