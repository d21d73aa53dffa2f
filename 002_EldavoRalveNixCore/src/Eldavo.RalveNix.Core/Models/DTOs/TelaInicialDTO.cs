/*
 * Supplies the home screen blocks from a built-in list of eight BlocoDTO entries filled at
 * construction. Each block falls into a group by its flags: Campanhas takes those with Campanha
 * set, Licenciadas those with Licenciada set, and Destaques those with neither. With the built-in
 * data that gives one campaign, three licensed blocks and four highlights. BlocoDTO carries the
 * display text, search text, image link and position of each block.
 */
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class TelaInicialDTO
    {
        /// <summary>
        /// Single source for all three group properties; it is private, so nothing outside the
        /// class can add to it.
        /// </summary>
        private List<BlocoDTO> Itens;

        public TelaInicialDTO()
        {
            Itens = new List<BlocoDTO>();
            Itens.AddRange(CriarCampanhasFake());
        }

        /// <summary>
        /// Each group getter filters again and returns a new list on every call, in list order
        /// rather than by Posicao, so changing a returned list leaves Itens unchanged; a block with
        /// both flags set would appear in both Campanhas and Licenciadas.
        /// </summary>
        public List<BlocoDTO> Campanhas => Itens.Where(x => x.Campanha).ToList();
        public List<BlocoDTO> Licenciadas => Itens.Where(x => x.Licenciada).ToList();
        public List<BlocoDTO> Destaques => Itens.Where(x => !x.Licenciada && !x.Campanha).ToList();

        public List<BlocoDTO> CriarCampanhasFake()
        {
            return new List<BlocoDTO>
            {
                new BlocoDTO
                {
                    // The first four entries have neither flag and become highlights at Posicao 1
                    // to 4. The next three are licensed, with their own Posicao 1 to 3. The last
                    // is the only campaign, at Posicao 0, and its TextoBusca differs from its
                    // Texto.
                    Texto = "Infinito",
                    TextoBusca = "Infinito",
                    LinkImagem = "https://imagens.example/arquivos/ids/1103791-800-800/TAM.jpg?v=637741116506770000",
                    Licenciada = false,
                    Posicao = 1
                },
                new BlocoDTO
                {
                    Texto = "Rhodium",
                    TextoBusca = "Rhodium",
                    LinkImagem = "https://imagens.example/arquivos/ids/1038699-800-800/TAM.jpg?v=637717740570200000",
                    Licenciada = false,
                    Posicao = 2
                },
                new BlocoDTO
                {
                    Texto = "Cruz",
                    TextoBusca = "Cruz",
                    LinkImagem = "https://imagens.example/arquivos/ids/1212952-800-800/TAM.jpg?v=637771458155770000",
                    Licenciada = false,
                    Posicao = 3
                },
                new BlocoDTO
                {
                    Texto = "Brincos",
                    TextoBusca = "Brincos",
                    LinkImagem = "https://imagens.example/arquivos/ids/1052972-800-800/TAM.jpg?v=637721612502430000",
                    Licenciada = false,
                    Posicao = 4
                },
                new BlocoDTO
                {
                    Texto = "Ana Hickmann",
                    TextoBusca = "Ana Hickmann",
                    LinkImagem = "https://imagens.example/arquivos/ids/1138140/352980063-10_12_fullbanner-2-_1920x400_ahharmonia_institucional.jpg?v=637752003133870000",
                    Licenciada = true,
                    Posicao = 1
                },
                new BlocoDTO
                {
                    Texto = "Simone",
                    TextoBusca = "Simone",
                    LinkImagem = "https://imagens.example/arquivos/ids/1138142/352909240-10_12_fullbanner-1-_1920x400_ssfe_institucional.jpg?v=637752004411200000",
                    Licenciada = true,
                    Posicao = 2
                },
                new BlocoDTO
                {
                    Texto = "Gio Antonelli",
                    TextoBusca = "Gio Antonelli",
                    LinkImagem = "https://imagens.example/arquivos/ids/1138144/353240685-10_12_fullbanner-4-_1920x400_prosperidade_institucional.jpg?v=637752005247200000",
                    Licenciada = true,
                    Posicao = 3
                },
                new BlocoDTO
                {
                    Texto = "Berloques",
                    TextoBusca = "241",
                    LinkImagem = "https://imagens.example/arquivos/ids/1046314/03_11_FullBanner(2)_Berloques_1920X400_Institucional.jpg?v=637719777575330000",
                    Licenciada = false,
                    Posicao = 0,
                    Campanha = true
                },
            };
        }
    }

    public class BlocoDTO
    {
        public string Texto { get; set; }
        public string TextoBusca { get; set; }
        public string LinkImagem { get; set; }
        /// <summary>
        /// Counts within a block's own group, so the same number repeats across groups.
        /// </summary>
        public int Posicao { get; set; }
        public bool Licenciada { get; set; }
        public bool Campanha { get; set; }
    }
}
