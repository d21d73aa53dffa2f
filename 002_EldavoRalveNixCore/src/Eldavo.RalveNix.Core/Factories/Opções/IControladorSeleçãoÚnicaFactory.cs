/*
 * Builds single-selection controllers either from a controller kind or, for installments, from the
 * decimal amount to split.
 */
using Eldavo.RalveNix.Core.ViewModels.Filtros;

namespace Eldavo.RalveNix.Core.Factories.Opções
{
    public interface IControladorSeleçãoÚnicaFactory
    {
        ControladorSeleçãoÚnica CriarControlador(TipoControladorSeleçãoÚnicaEnum tipoControlador);

        ControladorSeleçãoÚnica CriarControladorDeParcelamento(decimal valorParcelar);
    }
}
