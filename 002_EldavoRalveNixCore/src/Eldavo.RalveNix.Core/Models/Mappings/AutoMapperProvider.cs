/*
 * Keeps the Prism container extension given to the constructor in a read-only field set once at
 * construction.
 */
using Prism.Ioc;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    public partial class AutoMapperProvider
    {
        private readonly IContainerExtension _containerExtension;

        public AutoMapperProvider(IContainerExtension containerExtension)
        {
            _containerExtension = containerExtension;
        }
    }
}
