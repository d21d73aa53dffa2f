/*
 * Holds one home-page configuration and its highlight items, and splits Destaques into three views
 * by the Campanha and Licenciada flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PaginaInicialDTO
    {
        public PaginaInicialDTO()
        {
            Destaques = new List<PaginaInicialDestaqueDTO>();
        }

        /// <summary>
        /// Each of these three getters filters Destaques into a fresh list on every read, so edits
        /// to a returned list never reach Destaques. An item flagged both Campanha and Licenciada
        /// appears in both lists, and ListaDestaques gets only items with neither flag.
        /// </summary>
        public List<PaginaInicialDestaqueDTO> Campanhas => Destaques.Where(x => x.Campanha).ToList();
        public List<PaginaInicialDestaqueDTO> Licenciadas => Destaques.Where(x => x.Licenciada).ToList();
        public List<PaginaInicialDestaqueDTO> ListaDestaques => Destaques.Where(x => !x.Licenciada && !x.Campanha).ToList();
        public int Id { get; set; }
        public string Descricao { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public string UsuarioId { get; set; }
        public DateTime DataCriacao { get; set; }
        public string UsuarioAlt { get; set; }
        public DateTime? DataAlt { get; set; }
        public string UsuarioExclusao { get; set; }
        public DateTime? DataExclusao { get; set; }

        public List<PaginaInicialDestaqueDTO> Destaques { get; set; }

    }
}
