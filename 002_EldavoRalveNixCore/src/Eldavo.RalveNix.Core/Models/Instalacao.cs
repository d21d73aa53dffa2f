/*
 * Installation record that implements the sync and user interfaces but carries no SQLite
 * attributes, so no table or column names are declared.
 */
using System;

namespace Eldavo.RalveNix.Core.Models
{
    public class Instalacao : IEntidadeSincronizável, IEntidadeComUsuário  
    {
        public int Id { get; set; }

        public DateTime DataInclusao { get; set; }

        public DateTimeOffset DataÚltimaAtualização { get; set; }

        public string RowVersion { get; set; }

        public bool SincronizaçãoPendente { get; set; }

        public string IdUsuário { get; set; }
    }
}
