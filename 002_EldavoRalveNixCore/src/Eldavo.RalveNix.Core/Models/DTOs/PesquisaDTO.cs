/*
 * Plain data for one linked entry: its period, title, description, link, last change and a
 * JaRespondida flag. With no JsonProperty attributes, Newtonsoft uses the C# property names.
 */
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PesquisaDTO
    {
        public string Id { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Link { get; set; }
        public DateTime DataAlteracao { get; set; }
        public bool JaRespondida { get; set; }
    }
}
