/*
 * Marks entities that carry a settable user identifier string.
 */
namespace Eldavo.RalveNix.Core.Models
{
    public interface IEntidadeComUsuário
    {
        string IdUsuário { get; set; }
    }
}
