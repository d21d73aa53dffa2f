/*
 * Registers a factory delegate in the underlying DryIoc container as a singleton, so the first
 * resolution runs it and later resolutions reuse its result.
 */
using DryIoc;

using Prism.DryIoc.Extensions;
using Prism.Ioc;

using System;

namespace Eldavo.RalveNix.Core.Registradores
{
    public static class IContainerExtensionHelpers
    {
        public static void RegisterInstanceAsSingleton<T>(this IContainerExtension extension, Func<IResolverContext, T> func)
        {
            extension.GetContainer().RegisterDelegate<T>(func, Reuse.Singleton, null);
        }
    }
}
