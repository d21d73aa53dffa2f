/*
 * Paging data for paged lists: items per page, current page, total pages and total items.
 */
namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PaginacaoDTO
    {
        public int QtyPerPage { get; set; }
        public int Page { get; set; }
        public int TotalPages { get; set; }
        public int TotalItems { get; set; }
    }
}
