/*
 * Response for a custom catalogue request, carrying only the catalogue's Guid.
 */
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CatálogoPersonalizadoResponseDTO
    {
        public Guid Id { get; set; }
    }
}
