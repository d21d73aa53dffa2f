/*
 * Adds one private integer field to the partial DetalhesProdutoPage class, a Xamarin.Forms
 * ContentPage whose XAML is compiled at build time rather than parsed at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.Models;
using FFImageLoading.Work;
using FFImageLoading.Svg.Forms;
using Prism.Plugin.Popups;
using Eldavo.RalveNix.Core.ViewModels;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesProdutoPage : ContentPage
    {
        private int _tamanhoListView;
        
    }
}
