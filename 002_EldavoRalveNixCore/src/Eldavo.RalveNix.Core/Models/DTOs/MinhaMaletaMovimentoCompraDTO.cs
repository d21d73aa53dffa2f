/*
 * A purchase movement; it adds no members to MinhaMaletaMovimentoDTO, so it differs only by type.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class MinhaMaletaMovimentoCompraDTO : MinhaMaletaMovimentoDTO
    {
    }
}
