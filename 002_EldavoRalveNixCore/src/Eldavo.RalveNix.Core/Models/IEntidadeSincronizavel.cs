/*
 * Sync metadata for an entity: last update time, a row version string and a pending flag.
 */
using System;

namespace Eldavo.RalveNix.Core.Models
{
    public interface IEntidadeSincronizável
    {
        DateTimeOffset DataÚltimaAtualização { get; set; }

        string RowVersion { get; set; }
        
        bool SincronizaçãoPendente { get; set; }
    }
}
