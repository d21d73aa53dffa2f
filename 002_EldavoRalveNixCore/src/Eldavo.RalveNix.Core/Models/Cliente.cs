/*
 * Stores a customer owned by a user, with contact data and a postal address split over columns
 * named without the accents of the property names. Only Nome and IdUsuário are required by the
 * schema. Sync follows the pattern of the other Guid-keyed entities: fill the Id before the first
 * insert, then mark the row pending with a UTC timestamp on each change.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("Clientes")]
    public class Cliente : IEntidadeSincronizável, IEntidadeComUsuário
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public bool Ativo { get; set; } = true;

        [NotNull]
        public string Nome { get; set; }

        public string Celular { get; set; }

        public string CPF { get; set; }

        /// <summary>
        /// Kept as a plain string, so no date format is enforced by this class.
        /// </summary>
        [Column("DataAniversario")]
        public string DataAniversário { get; set; }

        public string TelefoneResidencial { get; set; }

        public string Email { get; set; }

        public string RowVersion { get; set; }

        [Column("EnderecoLogradouro")]
        public string EndereçoLogradouro { get; set; }

        [Column("EnderecoNumero")]
        public string EndereçoNúmero { get; set; }

        [Column("EnderecoComplemento")]
        public string EndereçoComplemento { get; set; }

        [Column("EnderecoBairro")]
        public string EndereçoBairro { get; set; }

        [Column("EnderecoCidade")]
        public string EndereçoCidade { get; set; }

        [Column("EnderecoEstado")]
        public string EndereçoEstado { get; set; }

        [Column("EnderecoCEP")]
        public string EndereçoCEP { get; set; }

        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }

        [NotNull]
        [Column("IdUsuario")]
        public string IdUsuário { get; set; }

        /// <summary>
        /// Leaves an existing Id alone; only Guid.Empty gets a generated value.
        /// </summary>
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
            {
                Id = GuidCombGenerator.Generate();
            }
        }

        public void AtualizarDadosDeSincronização()
        {
            SincronizaçãoPendente = true;
            DataÚltimaAtualização = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Soft delete that only clears Ativo; it does not mark the row as pending synchronization.
        /// </summary>
        public void Inativar()
        {
            Ativo = false;
        }
    }
}
