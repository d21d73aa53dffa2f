/*
 * Supplies two-way bindings to the NomeGrupo, Percentual and Valor properties of
 * ConfiguracaoPrecoGrupoViewModel, with paths taken by nameof so renames carry over.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListarGruposAlteracaoDePreco
    {
        private static Binding NomeGrupoBinding()
        {
            // TwoWay sends edits made in the control back to the view model.
            return new Binding(nameof(ConfiguracaoPrecoGrupoViewModel.NomeGrupo), BindingMode.TwoWay);
        }

        private static Binding PercentualBinding()
        {
            return new Binding(nameof(ConfiguracaoPrecoGrupoViewModel.Percentual), BindingMode.TwoWay);
        }

        private static Binding ValorBinding()
        {
            return new Binding(nameof(ConfiguracaoPrecoGrupoViewModel.Valor), BindingMode.TwoWay);
        }
    }
}
