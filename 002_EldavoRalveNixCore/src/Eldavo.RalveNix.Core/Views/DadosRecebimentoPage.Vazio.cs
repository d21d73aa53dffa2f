using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Enums;
using Eldavo.RalveNix.Core.Extensions;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Services.Dialogs;
using Eldavo.RalveNix.Core.Services.Validação;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Eldavo.RalveNix.Core.Views.Filtros;
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DadosRecebimentoPage : ContentPage
    {
    }
}
