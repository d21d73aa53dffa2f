/*
 * Exposes localized AppResources strings as static fields for side-menu labels and default
 * product-not-found messages. Each field is read once when its class is initialized, so a later
 * culture change does not update it.
 */
using Eldavo.RalveNix.Core.Resources;
namespace Eldavo.RalveNix.Core.Utils
{
    public static class LabelMenuLateral
    {
        public static readonly string Configurações = AppResources.Configurações;

        public static readonly string CatálogosPersonalizados = AppResources.CatálogosPersonalizados;
    }

    public class EldavoMensagens
    {
        public static readonly string MensagemPadrãoProdutoNãoEncontrado = AppResources.ProdutoNãoEncontradoEntreEmContato;

        public static readonly string MensagemPadrãoProdutoNãoEncontradoSemInternet = AppResources.ProdutoNãoEncontradoConecteSeInternet;
    }
}
