/*
 * Full view of one purchase: the summary fields plus its line items in Itens. The purchase key is
 * IdCompra and the distributor key is IdDistribuidor, and no SQLite mapping is declared.
 */
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models
{
    public class CompraDetalheConsultora
    {
        public string IdCompra { get; set; }
        
        public string NomeDaEmpresa { get; set; }

        public DateTime DataDaCompra { get; set; }

        public string TipoDaCompra { get; set; }

        public string FormaDePagamento { get; set; }
        
        public decimal ValorTotal { get; set; }

        public int TotalItems { get; set; }

        public string NumeroNotaFiscal { get; set; }

        public string KeyNotaFiscal { get; set; }

        public List<CompraItemConsultora> Itens { get; set; }

        public int IdDistribuidor { get; set; }
    }
}
