/*
 * List popup kinds, numbered from 1 and starting with Ordenação.
 */
namespace Eldavo.RalveNix.Core.Navegação
{
    public enum TipoPopupLista
    {
        Ordenação = 1,
        Coleção,
        MaisFiltros,
        FormasPagamento,
        CondiçõesPagamento,
        ParcelasPagamento
    }
}
