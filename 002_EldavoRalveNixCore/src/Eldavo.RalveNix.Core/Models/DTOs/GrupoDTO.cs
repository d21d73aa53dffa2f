/*
 * Product group with its own id, a group code, the family code it belongs to and a description. It
 * has no JSON attributes, so default naming applies to every property.
 */
namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class GrupoDTO
    {
        public GrupoDTO()
        {

        }

        public int Id { get; set; }
        public int CodigoGrupo { get; set; }
        public int CodigoFamilia { get; set; }
        public string Descricao { get; set; }
    }
}
