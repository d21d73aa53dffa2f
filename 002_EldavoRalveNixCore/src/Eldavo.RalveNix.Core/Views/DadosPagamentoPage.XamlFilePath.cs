using Microsoft.AppCenter.Analytics;
using MvvmHelpers;
using Eldavo.RalveNix.Core.Enums;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Services.Interfaces;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlFilePath("Views/DadosPagamentoPage.xaml")]
    public partial class DadosPagamentoPage : ContentPage
    {
    }
}
