/*
 * Advertisement with a display window, target economic-group ids and image URLs, compared by Id
 * alone.
 */
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PublicidadeDTO
    {
        public PublicidadeDTO()
        {
            GruposEconomicos = new List<int>();
        }

        public int Id { get; set; }
        public string Descricao { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public List<int> GruposEconomicos { get; set; }
        public List<string> UrlImagens { get; set; }

        /// <summary>
        /// Active when DataInicio &lt;= now &lt; DataFim, using local DateTime.Now: the start is
        /// inclusive and the end exclusive.
        /// </summary>
        public bool PublicidadeAtiva() => this.DataInicio <= DateTime.Now && this.DataFim > DateTime.Now;

        /// <summary>
        /// Equal only to an object of the exact same runtime type with the same Id. GetHashCode
        /// hashes Id to match, so sets and Distinct remove duplicates by Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null ||
                !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                PublicidadeDTO tmp = (PublicidadeDTO)obj;
                return (this.Id == tmp.Id);
            }
        }

        public override int GetHashCode() => Id.GetHashCode();
    }

}
