/*
 * Summary of one purchase: distributor, company name, date, type, payment method, totals and
 * invoice data. It carries no SQLite attributes, so no local table is mapped here.
 */
using System;

namespace Eldavo.RalveNix.Core.Models
{
    public class CompraConsultora
    {
        public string IdOrigem { get; set; }
        
        public int DistribuidorId { get; set; }

        public string NomeDaEmpresa { get; set; }

        public DateTime DataDaCompra { get; set; }

        public string TipoDaCompra { get; set; }

        public string FormaDePagamento { get; set; }
        
        public decimal ValorTotal { get; set; }

        public int TotalItems { get; set; }

        public string NumeroNotaFiscal { get; set; }

        public string KeyNotaFiscal { get; set; }
    }
}
