using Eldavo.RalveNix.Core.Models.DTOs;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    public partial class AutoMapperProvider
    {
    }
}
