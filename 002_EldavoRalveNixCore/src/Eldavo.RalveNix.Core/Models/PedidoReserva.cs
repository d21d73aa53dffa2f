/*
 * Carries a reservation order: the store's identity, a note and its items. Each item has a numeric
 * full product code, a quantity and a suggested price.
 */
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models
{
    public class PedidoReserva
    {
        public string RazaoSocial { get; set; }
        public string InfoLoja { get; set; }
        public string CNPJ { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// Not initialized, so it stays null until assigned.
        /// </summary>
        public List<PedidoReservaItem> Itens { get; set; }
    }

    public class PedidoReservaItem
    {
        public long CodigoProdutoCompleto { get; set; }
        public int Quantidade { get; set; }
        public decimal PrecoSugerido { get; set; }
    }
}
