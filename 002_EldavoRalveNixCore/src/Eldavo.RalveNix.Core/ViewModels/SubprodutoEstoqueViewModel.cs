/*
 * Holds one subproduct's size and stock counts and turns them into availability labels from the
 * app resources. The virtual stock reads Disponível whenever it is above zero, while the
 * physical-store stock uses thresholds to choose Disponível, SobConsulta or Indisponível.
 */
using Eldavo.RalveNix.Core.Infraestrutura;
using SQLite;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class SubprodutoEstoqueViewModel
    {
        public SubprodutoEstoqueViewModel()
        {
        }

        public SubprodutoEstoqueViewModel(string subProduto, int estoqueMinhaMaleta)
        {
            SubProduto = subProduto;
            EstoqueMinhaMaleta = estoqueMinhaMaleta;
        }

        public int CódigoSubproduto { get; set; }
        public string SubProduto { get; set; }
        public string Tamanho { get; set; }
        public int? Estoque { get; set; }
        public int? EstoqueLojaFisica { get; set; }

        /// <summary>
        /// These are lifted comparisons on int?: a null count compares as false, so a missing count
        /// is treated like zero stock.
        /// </summary>
        public bool MostrarEstoque => Estoque > 0;
        public bool MostrarEstoqueLojaFisica => EstoqueLojaFisica > 0;
        public string QuantidadePeçasEstoqueVirtual
        {
            get
            {
                if (Estoque > 0)
                    return Resources.AppResources.Disponível;

                return Resources.AppResources.Indisponível;
            }
        }
        public string QuantidadePeçasEstoqueFisico => CalcularDisponibilidadeDoEstoqueLojaFisica();
        /// <summary>
        /// Same rule and result as QuantidadePeçasEstoqueVirtual.
        /// </summary>
        public string QuantidadePeçasEstoque
        {
            get
            {
                if (Estoque > 0)
                    return Resources.AppResources.Disponível;

                return Resources.AppResources.Indisponível;
            }
        }

        public int EstoqueMinhaMaleta { get; set; }

        /// <summary>
        /// Example: null, 0 or 1 give Indisponível, and 2, 3 or 4 give SobConsulta. The lower bound
        /// is strict, so exactly 1 is excluded. A count of 5 or more gives Disponível.
        /// </summary>
        public string CalcularDisponibilidadeDoEstoqueLojaFisica()
        {
            if (EstoqueLojaFisica != null)
            {
                const int ESTOQUE_CRITICO = 5;
                const int ESTOQUE_MINIMO = 1;

                var estoque = EstoqueLojaFisica.GetValueOrDefault();
                if (estoque >= ESTOQUE_CRITICO)
                    return Resources.AppResources.Disponível;

                switch (estoque)
                {
                    case var _ when (ESTOQUE_MINIMO < estoque && estoque < ESTOQUE_CRITICO):
                        return Resources.AppResources.SobConsulta;
                    default:
                        break;
                }
            }

            return Resources.AppResources.Indisponível;
        }
    }
}
