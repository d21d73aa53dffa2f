/*
 * Generic request wrapper carrying a sequence of T in Dados.
 */
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class RequestDTO<T>
    {
        public IEnumerable<T> Dados { get; set; }
    }
}
