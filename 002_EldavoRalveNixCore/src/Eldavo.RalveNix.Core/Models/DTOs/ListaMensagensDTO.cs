/*
 * One page of messages together with the paging data.
 */
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ListaMensagensDTO
    {
        public List<MensagemDTO> Messages { get; set; }
        public PaginacaoDTO Paginator { get; set; }
    }
}
