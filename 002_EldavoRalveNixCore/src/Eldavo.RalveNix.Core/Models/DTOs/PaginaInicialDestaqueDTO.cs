/*
 * Home page highlight with text, search text, image link, position and flags for licensed,
 * campaign and promotion. It also records who created, changed and deleted it, and when.
 */
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PaginaInicialDestaqueDTO
    {
        public PaginaInicialDestaqueDTO()
        {
            // Sets a fixed default image; a deserializer that calls this constructor first and
            // then sets properties replaces it whenever the payload has a value.
            LinkImagem = "https://imagens.cdnetweb.com.br/Material.ashx?MaterialId=965549";
        }
        public int Id { get; set; }
        public int PaginaInicialId { get; set; }
        public string Texto { get; set; }
        public string TextoBusca { get; set; }
        public string LinkImagem { get; set; }
        public int Posicao { get; set; }
        public bool Licenciada { get; set; }
        public bool Campanha { get; set; }
        public bool Promocao { get; set; }
        public string UsuarioId { get; set; }
        public DateTime DataCriacao { get; set; }
        public string UsuarioAlt { get; set; }
        /// <summary>
        /// The change and deletion dates are nullable, unlike the creation date, so an unchanged or
        /// undeleted highlight can leave them empty.
        /// </summary>
        public DateTime? DataAlt { get; set; }
        public string UsuarioExclusao { get; set; }
        public DateTime? DataExclusao { get; set; }
    }
}
