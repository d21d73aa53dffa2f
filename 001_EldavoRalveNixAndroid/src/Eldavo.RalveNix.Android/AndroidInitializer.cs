using Prism;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Store.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Droid
{
    // The platform's services: the config in the container and as the DependencyService global instance (the two
    // constructors of UserSession/EldavoWebAuthenticator read it from either), and the device services as the core
    // asks for them (gallery from the container; notifications and store through DependencyService).
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var configFile = new ConfigFile();
            containerRegistry.RegisterInstance<IConfigFile>(configFile);
            DependencyService.RegisterSingleton<IConfigFile>(configFile);

            containerRegistry.RegisterSingleton<IGaleriaFotos, GaleriaFotos>();
            DependencyService.RegisterSingleton<IGerenciadorNotificacoes>(new GerenciadorNotificacoes());
            DependencyService.RegisterSingleton<IStoreInfo>(new StoreInfo());
        }
    }
}
