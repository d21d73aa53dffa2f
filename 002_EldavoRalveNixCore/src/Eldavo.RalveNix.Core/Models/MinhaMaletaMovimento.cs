/*
 * Records one change to a product's quantity: the previous and new counts, when it happened (kept
 * as a string), the kind of movement and a sale value. It also carries the sync and user fields of
 * IEntidadeSincronizável and IEntidadeComUsuário. Unlike MinhaMaletaProduto, it has no sqlite-net
 * table or column attributes.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    public class MinhaMaletaMovimento : IEntidadeSincronizável, IEntidadeComUsuário
    {
        public MinhaMaletaMovimento()
        {
        }

        /// <summary>
        /// Chains to the empty constructor and copies every movement value, then calls
        /// AtualizarDadosDeSincronização. IdUsuário and RowVersion are not set here, so the caller
        /// must assign them.
        /// </summary>
        public MinhaMaletaMovimento(string idOrigem, string codigoProdutoCompleto, int quantidadeAnterior, int quantidadeNova, string dataMovimento, MinhaMaletaTipoMovimentoEnum tipoMovimento, double valorVenda) : this()
        {
            IdOrigem = idOrigem;
            CodigoProdutoCompleto = codigoProdutoCompleto;
            QuantidadeAnterior = quantidadeAnterior;
            QuantidadeNova = quantidadeNova;
            DataMovimento = dataMovimento;
            TipoMovimento = tipoMovimento;
            ValorVenda = valorVenda;

            AtualizarDadosDeSincronização();
        }

        public string CodigoProdutoCompleto
        {
            get; set;
        }
        public string IdOrigem
        {
            get; set;
        }
        public int QuantidadeAnterior
        {
            get; set;
        }
        public int QuantidadeNova
        {
            get; set;
        }
        public string DataMovimento
        {
            get; set;
        }
        public MinhaMaletaTipoMovimentoEnum TipoMovimento
        {
            get; set;
        }
        public double ValorVenda
        {
            get; set;
        }
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        public string RowVersion { get; set; }
        public bool SincronizaçãoPendente { get; set; }
        public string IdUsuário { get; set; }

        public void AtualizarDadosDeSincronização()
        {
        }
    }
}
