/*
 * Builds the nested option list for the "all filters" accordion, either restored from a JSON
 * snapshot saved in Xamarin.Essentials Preferences or assembled from fixed sections plus the
 * caller's campaigns. The single method returns an ObservableCollection of ItemAccordionControle.
 * Each section holds FiltroTodosViewModel options in the list that matches its Tipo: checkbox,
 * radio button or entry. Campaign options are the only part taken from input, and every other
 * option set is a literal in this method. Callers choose between the saved snapshot and a fresh
 * build with the novo flag, so resetting the filters means passing true.
 */
using System.Collections.Generic;
using System.Linq;
using Eldavo.RalveNix.Core.Controles.Accordion;
using Eldavo.RalveNix.Core.Models.Extensions;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Holds no state of its own; both paths create new collections on each call, so sections
    /// returned by one call are not shared with another.
    /// </summary>
    public static class FiltroTodosCarrgamentoDados
    {
        /// <summary>
        /// Returns the filter sections in display order. With novo false and a non-empty snapshot
        /// saved, the snapshot wins and campanhas is never read; otherwise thirteen sections are
        /// built, with campanhas supplying the sixth. On the rebuild path a null campanhas makes
        /// OrderByDescending throw ArgumentNullException, while an empty list gives an empty
        /// Campanhas section.
        /// </summary>
        internal static ObservableCollection<ItemAccordionControle> CarregaListaDeFiltroTodos(List<Models.Coleção> campanhas, bool novo = false)
        {
            var lista = new ObservableCollection<ItemAccordionControle>();

            // The empty-string default stands for nothing saved, and the check below treats it the
            // same as an entry that was stored as an empty string.
            var listaRecuperada = Preferences.Get("ItensSelecionadosFiltro", "");
            // novo lets the caller bypass the snapshot without deleting it, so a later call with
            // novo false returns the same saved sections again.
            if (!novo && !string.IsNullOrEmpty(listaRecuperada))
            {
                // The snapshot must be JSON for a sequence of ItemAccordionControle and is
                // returned as stored. Sections or options added to the fixed lists below only show
                // up once a rebuild is forced with novo true.
                var novaLista = JsonConvert.DeserializeObject<IEnumerable<ItemAccordionControle>>(listaRecuperada);
                lista = new ObservableCollection<ItemAccordionControle>(novaLista.ToList());
                return lista;
            }
            // Checkbox sections set Tipo to "Checkbox", fill only ListaCheckDeFiltros and use
            // section Id 1. The radio and entry sections at the end use Id 0 and fill
            // ListaRadioDeFiltros or ListaInputDeFiltros instead, so Tipo and the filled list must
            // be changed together. Each option repeats the section kind as its RootTipo.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Categoria",
                Icone = "\uF5FD",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Anel", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(2, "Brincos", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(3, "Cordões & Corrente", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(4, "Pingentes", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(5, "Pulseiras", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(6, "Relógios", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(7, "Chaveiros", "Categoria", "Checkbox"),
                    new FiltroTodosViewModel(8, "Pet", "Categoria", "Checkbox")
                }
            });
            // Option Ids are unique only within one RootFiltro: Id 1 here also appears under
            // Categoria. Ids also run out of order (9, 1, 3, 13, 8, 11, 12), so an option is
            // picked out by RootFiltro plus Id, not by its position or its Id alone.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Família",
                Icone = "\uE537",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(9, "Aço", "Família", "Checkbox"),
                    new FiltroTodosViewModel(1, "Joia banhada ouro 18k", "Família", "Checkbox"),
                    new FiltroTodosViewModel(3, "Prata", "Família", "Checkbox"),
                    new FiltroTodosViewModel(13, "Relógio", "Família", "Checkbox"),
                    new FiltroTodosViewModel(8, "Rhodium", "Família", "Checkbox"),
                    new FiltroTodosViewModel(11, "Rhodium negro", "Família", "Checkbox"),
                    new FiltroTodosViewModel(12, "Platina", "Família", "Checkbox")
                }
            });
            // Options get RootFiltro "Tema", not the title "Temas". The same split holds for
            // Estilos/Estilo, Acessórios/Acessorio, Letras/Letra, Santos/Santo, Gênero/Genero,
            // Faixa Etária/FaixaEtaria, Faixa de Preço/FaixaPreco and Tamanhos/Tamanho, so
            // anything matching on RootFiltro must use the option's spelling, not the title.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Temas",
                Icone = "\uF53F",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Mãe/família", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(3, "Religioso", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(5, "Romântico", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(6, "Festa", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(7, "Formatura / profissões", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(12, "Básicos", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(13, "Clássicos com pedra", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(14, "Moderno", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(23, "Kids", "Tema", "Checkbox"),
                    new FiltroTodosViewModel(24, "Masculino", "Tema", "Checkbox")

                }
            });
            // Options are listed in display order, not Id order. Ids here run from 2 to 61 with
            // gaps, and several of them also occur under Letras with a different label, for
            // example 49 is "Botão" here and "Letra f" there; only RootFiltro tells them apart.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Estilos",
                Icone = "\uF53F",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(15, "Anel skinny", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(2, "Aliança fina", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(4, "Argola", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(5, "Bracelete", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(49, "Botão", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(51, "Aliança média/grossa", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(8, "Tornozeleira", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(9, "Ear cuff", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(48, "Solitário", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(11, "Choker", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(50, "Pequeno", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(52, "Corrente média", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(14, "Colar gravata", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(53, "Corrente grossa", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(19, "Colar com pingente", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(47, "Duplo/triplo", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(54, "Pérola", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(22, "Meia aliança/aparador", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(55, "Médio", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(32, "Outros", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(33, "Escapulario", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(34, "Anel ajustável", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(35, "Corrente fina", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(36, "Pêndulo", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(56, "Resina", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(38, "Colar longo", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(57, "Franja", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(41, "Pingente com fecho", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(42, "Riviera", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(43, "Miçanga/cristal", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(45, "Joia para cabelo", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(46, "Maxi", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(25, "Pulseira com berloque", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(26, "Piercing de pressão", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(27, "Medalha/mandala", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(28, "Pingente com berloque", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(60, "Berloque", "Estilo", "Checkbox"),
                    new FiltroTodosViewModel(61, "Personalizável", "Estilo", "Checkbox"),
                }
            });
            // Acessorio options reuse Ids 1 to 5, and the label "Resina" also exists under Estilos
            // with Id 56, so neither Id nor Nome alone identifies an option across sections.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Acessórios",
                Icone = "\uE537",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Perola", "Acessorio", "Checkbox"),
                    new FiltroTodosViewModel(2, "Cristal", "Acessorio", "Checkbox"),
                    new FiltroTodosViewModel(3, "Zirconia", "Acessorio", "Checkbox"),
                    new FiltroTodosViewModel(4, "Pedra natural", "Acessorio", "Checkbox"),
                    new FiltroTodosViewModel(5, "Resina", "Acessorio", "Checkbox"),
                }
            });
            // The only section built from input: each campaign becomes one Checkbox option whose
            // Id and Nome come from the campaign's Id and Descrição.
            var listaCampanha = new ObservableCollection<FiltroTodosViewModel>();
            // Sorting by descending Id puts higher Ids first, e.g. campaigns with Ids 3, 7, 5 are
            // shown as 7, 5, 3. ToList materialises the query before it is appended through the
            // AddRange extension.
            listaCampanha.AddRange(campanhas.OrderByDescending(s => s.Id).Select(s => new FiltroTodosViewModel(s.Id, s.Descrição, "Campanhas", "Checkbox")).ToList());

            // Campanhas is the one section whose RootFiltro text equals its title, and it sits
            // sixth, between Acessórios and Cor.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Campanhas",
                Icone = "%",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = listaCampanha
            });

            // Unlike the other sections, Cor is held in a local first, but it is added right after
            // with no further changes, so its place in the order is the same as an inline add.
            var itemAccordionCor = new ItemAccordionControle()
            {
                Title = "Cor",
                Icone = "\uF55D",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Amarelo", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(2, "Azul", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(3, "Branco", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(4, "Preto", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(5, "Verde", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(6, "Vermelho", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(7, "Pérola", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(8, "Bege", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(9, "Colorido", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(10, "Coral", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(11, "Cinza", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(12, "Fumê", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(13, "Lilás", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(14, "Marrom", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(15, "Rosa", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(16, "Laranja", "Cor", "Checkbox"),
                    new FiltroTodosViewModel(17, "Pérola negra", "Cor", "Checkbox"),
                }
            };

            lista.Add(itemAccordionCor);

            // Letter options run from a to z on consecutive Ids 44 to 69, so a letter's Id is 44
            // plus its zero-based alphabet position, e.g. "Letra c" is 44 + 2 = 46.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Letras",
                Icone = "\uF228",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(44, "Letra a", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(45, "Letra b", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(46, "Letra c", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(47, "Letra d", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(48, "Letra e", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(49, "Letra f", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(50, "Letra g", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(51, "Letra h", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(52, "Letra i", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(53, "Letra j", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(54, "Letra k", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(55, "Letra l", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(56, "Letra m", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(57, "Letra n", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(58, "Letra o", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(59, "Letra p", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(60, "Letra q", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(61, "Letra r", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(62, "Letra s", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(63, "Letra t", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(64, "Letra u", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(65, "Letra v", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(66, "Letra w", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(67, "Letra x", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(68, "Letra y", "Letra", "Checkbox"),
                    new FiltroTodosViewModel(69, "Letra z", "Letra", "Checkbox"),
                }

            });
            // Ids jump from 81 to 93 and then go 94, 95, 98; they are literal values that do not
            // depend on position in the list.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Santos",
                Icone = "%",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(70, "Coração de jesus", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(71, "Coração de maria", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(72, "N.s. aparecida", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(73, "N.s. do carmo", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(74, "N.s. de fatima", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(75, "Santo antônio", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(76, "São jorge", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(77, "São josé", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(78, "São judas tadeu", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(79, "Santo expedito", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(80, "São cristovão", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(81, "Anjo da guarda", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(93, "N. s. de nazaré", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(94, "N.s. graças", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(95, "N.s. perpétuo socorro", "Santo", "Checkbox"),
                    new FiltroTodosViewModel(98, "Santa rita de cassia", "Santo", "Checkbox")
                }

            });
            // Gênero reuses Ids 1 to 3 under RootFiltro "Genero", which is written without the
            // accent.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Gênero",
                Icone = "\uF228",
                Done = false,
                Id = 1,
                Tipo = "Checkbox",
                ListaCheckDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Feminino", "Genero", "Checkbox"),
                    new FiltroTodosViewModel(2, "Masculino", "Genero", "Checkbox"),
                    new FiltroTodosViewModel(3, "Unissex", "Genero", "Checkbox"),

                }

            });

            // The only RadioButton section: its options go in ListaRadioDeFiltros with RootTipo
            // "RadioButton", and its Id 0 sets it apart from the Id 1 checkbox sections.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Faixa Etária",
                Icone = "\uF0E7",
                Done = false,
                Id = 0,
                Tipo = "RadioButton",
                ListaRadioDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Todos", "FaixaEtaria", "RadioButton"),
                    new FiltroTodosViewModel(2, "Adulto", "FaixaEtaria", "RadioButton"),
                    new FiltroTodosViewModel(3, "Infantil", "FaixaEtaria", "RadioButton")
                }
            });

            // No option passes the constructor's optional valor argument, so every Valor starts
            // null, including those of the Mínimo and Máximo entry options.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Faixa de Preço",
                Icone = "\uF3D1",
                Done = false,
                Id = 0,
                Tipo = "Entry",
                ListaInputDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Mínimo", "FaixaPreco", "Entry"),
                    new FiltroTodosViewModel(2, "Máximo", "FaixaPreco", "Entry")
                }
            });

            // A single Entry option whose label gives sizes as a comma-separated example; its Id 1
            // is also used by options in many other sections.
            lista.Add(new ItemAccordionControle()
            {
                Title = "Tamanhos",
                Icone = "\uF424",
                Done = false,
                Id = 0,
                Tipo = "Entry",
                ListaInputDeFiltros = new ObservableCollection<FiltroTodosViewModel>
                {
                    new FiltroTodosViewModel(1, "Tamanho 14,15,16", "Tamanho", "Entry")
                }
            });
            // Order of a fresh build: Categoria, Família, Temas, Estilos, Acessórios, Campanhas,
            // Cor, Letras, Santos, Gênero, Faixa Etária, Faixa de Preço, Tamanhos.
            return lista;
        }
    }
}
