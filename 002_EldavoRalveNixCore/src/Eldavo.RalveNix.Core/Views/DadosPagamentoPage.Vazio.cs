using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Services.Database;
using Eldavo.RalveNix.Core.Services.Venda;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DadosPagamentoPage : ContentPage
    {
    }
}
