/*
 * Builds one AutoMapper configuration the way the app does, through AutoMapperProvider over a
 * DryIoc-backed Prism container. It checks that configuration from three sides: the whole
 * configuration validates, every type pair the app maps has a type map, and selected maps carry
 * ids, row versions, dates and derived values across. The mapper is created once in a static field
 * and shared by every test. Tests map entities to DTOs and back, or entities to view models and
 * back, then compare the fields that the sync and receivable rules rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.Internal;
using DryIoc;
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Models.Mappings;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Prism.DryIoc;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Os mapas do AutoMapper que o app usa: configuração completa e as regras de sincronização e de recebíveis.
    public class MapeamentosTests
    {
        /// <summary>
        /// Built once when the class is first used; every test reads this same instance, and no
        /// test changes its configuration.
        /// </summary>
        private static readonly IMapper Mapper = CriarMapper();

        // Como no app: os view models de produto e de venda pedem o gerador de imagens (com o config) e a conectividade ao container.
        private static IMapper CriarMapper()
        {
            // A new container with Prism's default rules; the registrations below supply what the
            // view model maps resolve.
            var container = new PrismContainerExtension(new Container(PrismContainerExtension.DefaultRules));
            container.Register(typeof(IGeradorDeImagensDoProduto), typeof(GeradorDeImagensDoProduto));
            container.Register(typeof(IFileAdapter), typeof(FileAdapter));
            container.Register(typeof(IFileSystem), typeof(FileSystemImplementation));
            container.Register(typeof(IConnectivity), typeof(ConnectivityImplementation));
            // The config file is an instance from the Droid project, registered under IConfigFile.
            container.RegisterInstance(typeof(Core.Models.Config.IConfigFile), new Droid.ConfigFile());
            return new AutoMapperProvider(container).ObterMapper();
        }

        [Fact]
        public void A_configuração_mapeia_todo_membro_de_destino()
        {
            // AutoMapper throws here if any destination member of any map is neither mapped nor
            // ignored.
            Mapper.ConfigurationProvider.AssertConfigurationIsValid();
        }

        // Os pares (por elemento) das chamadas Map<…> do app; um par sem mapa só falharia ao rodar.
        [Fact]
        public void Toda_chamada_Map_do_app_tem_seu_mapa()
        {
            // Synced entities map in both directions, so each pair is also checked reversed below.
            var sincronizadas = new[]
            {
                (typeof(Venda), typeof(VendaDTO)), (typeof(VendaProduto), typeof(VendaProdutoDTO)), (typeof(VendaParcela), typeof(VendaParcelaDTO)),
                (typeof(VendaRecebível), typeof(VendaRecebívelDTO)), (typeof(VendaRecebido), typeof(VendaRecebidoDTO)), (typeof(Cliente), typeof(ClienteDTO)),
                (typeof(ProdutoPromoção), typeof(ProdutoPromoçãoDTO)), (typeof(CatálogoPersonalizado), typeof(CatálogoPersonalizadoDTO)),
                (typeof(CatálogoPersonalizadoProduto), typeof(CatálogoPersonalizadoProdutoDTO)), (typeof(ConfiguraçãoPreçoProduto), typeof(ConfiguraçãoPreçoProdutoDTO)),
                (typeof(ConfiguraçãoPreço), typeof(ConfiguraçãoPreçoDTO)), (typeof(MinhaMaletaProduto), typeof(MinhaMaletaProdutoDTO)),
                (typeof(MinhaMaletaMovimento), typeof(MinhaMaletaMovimentoDTO)), (typeof(Instalacao), typeof(InstalacaoDTO)),
            };
            // Pairs the app maps in one direction only.
            var deUmLado = new[]
            {
                (typeof(MinhaMaletaMovimentoCompraDTO), typeof(MinhaMaletaMovimento)),
                (typeof(ProdutoDTO), typeof(Produto)), (typeof(ProdutoDTO), typeof(ProdutoResumido)), (typeof(ProdutoResumido), typeof(Produto)),
                (typeof(FamíliaDTO), typeof(Família)), (typeof(FamíliaDTO), typeof(FamiliaAlteracaoPrecoViewModel)), (typeof(Família), typeof(FiltroFamíliaViewModel)),
                (typeof(AgrupamentoDeFamiliaViewModel), typeof(AgrupamentoDeFamiliaViewModel)), (typeof(GrupoDTO), typeof(Grupo)),
                (typeof(ColeçãoDTO), typeof(Coleção)), (typeof(CorLetraSantoDTO), typeof(CorLetraSanto)), (typeof(CompraConsultoraDTO), typeof(CompraConsultora)),
                (typeof(EstoqueDistribuidorDTO), typeof(DadosEstoqueViewModel)), (typeof(InformaçõesLinkPagamentoDaMuxi), typeof(VendaComLinkPagamentoMuxi)),
                (typeof(CompraDetalheConsultoraDTO), typeof(CompraDetalheConsultoraViewModel)),
                (typeof(Produto), typeof(ProdutoViewModel)), (typeof(ProdutoResumido), typeof(ProdutoViewModel)), (typeof(ProdutoSimilar), typeof(ProdutoViewModel)),
                (typeof(ConjuntoRelacionado), typeof(ProdutoViewModel)), (typeof(BuscaProdutoSelecionado), typeof(ProdutoViewModel)),
                (typeof(ProdutoViewModel), typeof(BuscaProdutoSelecionado)), (typeof(ProdutoViewModel), typeof(CatálogoPersonalizadoProduto)),
                (typeof(BuscaProdutoSelecionado), typeof(CatálogoPersonalizadoProduto)), (typeof(ProdutoViewModel), typeof(CatálogoPersonalizadoProdutoCompartilhadoDTO)),
                (typeof(ProdutoTamanho), typeof(SubprodutoViewModel)), (typeof(ProdutoTamanho), typeof(ItensMaletaViewModel)),
                (typeof(VendaParcela), typeof(VendaRecebível)), (typeof(VendaParcela), typeof(ParcelamentoViewModel)), (typeof(ParcelamentoViewModel), typeof(VendaParcela)),
                (typeof(VendaProduto), typeof(VendaProdutoViewModel)), (typeof(VendaProdutoViewModel), typeof(VendaProduto)), (typeof(BuscaProdutoSelecionado), typeof(VendaProdutoViewModel)),
                (typeof(VendaRecebível), typeof(RecebívelViewModel)), (typeof(RecebívelViewModel), typeof(VendaRecebível)), (typeof(RecebívelViewModel), typeof(VendaRecebido)),
                (typeof(VendaRecebido), typeof(RecebidoViewModel)), (typeof(RecebidoViewModel), typeof(VendaRecebido)), (typeof(VendaRecebido), typeof(DetalhesPagamentoViewModel)),
                (typeof(Cliente), typeof(ClienteViewModel)), (typeof(ClienteViewModel), typeof(Cliente)),
            };

            // The full list is the 14 synced pairs, their 14 reverses, and then the one-way pairs.
            var pares = sincronizadas.Concat(sincronizadas.Select(p => (p.Item2, p.Item1))).Concat(deUmLado);
            // FindTypeMapFor returns null when the exact pair has no map. Each such pair is named
            // "Source -> Destination", so a failure lists all missing pairs at once.
            var semMapa = pares.Where(p => Mapper.ConfigurationProvider.Internal().FindTypeMapFor(p.Item1, p.Item2) is null).Select(p => $"{p.Item1.Name} -> {p.Item2.Name}");
            Assert.Empty(semMapa);
        }

        /// <summary>
        /// Sends a sale to its DTO and back through the collection overloads. Id, row version, both
        /// dates, the extra value and the payment condition survive the trip, and the parcel inside
        /// the DTO gets the sale's id. The returned entity is expected to come back with
        /// SincronizaçãoPendente false and IdUsuário null, unlike the original.
        /// </summary>
        [Fact]
        public void Venda_vai_ao_servidor_e_volta_com_id_rowversion_e_datas()
        {
            var venda = new Venda
            {
                Id = Guid.NewGuid(),
                IdUsuário = "consultora-1",
                NomeCliente = "Ana",
                DataVenda = new DateTimeOffset(2026, 3, 4, 10, 0, 0, TimeSpan.FromHours(-3)),
                ValorAcréscimo = 5m,
                ValorTotal = 105m,
                CondiçãoDePagamento = CondiçãoDePagamentoEnum.APrazo,
                RowVersion = "0000000000000A1F",
                DataÚltimaAtualização = new DateTimeOffset(2026, 3, 4, 13, 0, 0, TimeSpan.Zero),
                SincronizaçãoPendente = true,
            };
            // The parcel gets no IdVenda here; the assertion on dto.Parcelas still expects the
            // sale's id there.
            venda.AtualizarParcelas(new[] { new VendaParcela { Id = Guid.NewGuid(), NúmeroParcela = 1, ValorParcela = 105m } });

            var dto = Mapper.Map<IEnumerable<VendaDTO>>(new[] { venda }).Single();
            var devolvida = Mapper.Map<IEnumerable<Venda>>(new[] { dto }).Single();

            Assert.Equal(venda.Id, dto.Id);
            Assert.Equal(venda.Id, dto.Parcelas.Single().IdVenda);
            Assert.Equal(venda.Id, devolvida.Id);
            Assert.Equal("0000000000000A1F", devolvida.RowVersion);
            Assert.Equal(venda.DataVenda, devolvida.DataVenda);
            Assert.Equal(venda.DataÚltimaAtualização, devolvida.DataÚltimaAtualização);
            Assert.Equal(5m, devolvida.ValorAcréscimo);
            Assert.Equal(CondiçãoDePagamentoEnum.APrazo, devolvida.CondiçãoDePagamento);
            Assert.False(devolvida.SincronizaçãoPendente);
            Assert.Null(devolvida.IdUsuário);
        }

        /// <summary>
        /// Unlike Venda, these entities keep IdUsuário across the round trip. For Instalacao the
        /// DTO holds a Guid equal to the parsed string, and mapping back yields the same text. The
        /// kit DTO's DataUltimaAtualizacao and RowVersion land on the entity.
        /// </summary>
        [Fact]
        public void Entidades_com_usuário_levam_e_trazem_o_IdUsuário()
        {
            var promoção = new ProdutoPromoção { Id = Guid.NewGuid(), IdUsuário = "consultora-1", CódigoProduto = 123456, RowVersion = "01" };
            var volta = Mapper.Map<ProdutoPromoção>(Mapper.Map<ProdutoPromoçãoDTO>(promoção));
            Assert.Equal(promoção.Id, volta.Id);
            Assert.Equal("consultora-1", volta.IdUsuário);

            var sub = Guid.NewGuid();
            var instalação = Mapper.Map<InstalacaoDTO>(new Instalacao { Id = 7, IdUsuário = sub.ToString() });
            Assert.Equal(sub, instalação.IdUsuario);
            Assert.Equal(sub.ToString(), Mapper.Map<Instalacao>(instalação).IdUsuário);

            var data = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero);
            var maleta = Mapper.Map<MinhaMaletaProduto>(new MinhaMaletaProdutoDTO { IdProduto = 12345601, DataUltimaAtualizacao = data, RowVersion = "02" });
            Assert.Equal(data, maleta.DataÚltimaAtualização);
            Assert.Equal("02", maleta.RowVersion);
        }

        [Fact]
        public void Parcela_vira_recebível_ativo_com_o_id_o_valor_e_o_número_dela()
        {
            var parcela = new VendaParcela
            {
                Id = Guid.NewGuid(),
                IdVenda = Guid.NewGuid(),
                NúmeroParcela = 2,
                ValorParcela = 49.90m,
                DataRecebimento = new DateTimeOffset(2026, 5, 10, 0, 0, 0, TimeSpan.Zero),
                FormaDePagamento = FormaDePagamentoEnum.Dinheiro,
                RowVersion = "0A",
            };

            // A parcel becomes a receivable. Its Id goes to IdParcela, and its value and number
            // become ValorRecebível and NúmeroRecebível. The date and payment form are copied, and
            // the new receivable is active. The parcel's row version is not carried over, and
            // Parcela points to the very same parcel object.
            var recebível = Mapper.Map<VendaRecebível>(parcela);

            Assert.Equal(parcela.Id, recebível.IdParcela);
            Assert.Equal(49.90m, recebível.ValorRecebível);
            Assert.Equal(2, recebível.NúmeroRecebível);
            Assert.Equal(parcela.DataRecebimento, recebível.DataRecebimento);
            Assert.Equal(FormaDePagamentoEnum.Dinheiro, recebível.FormaDePagamento);
            Assert.True(recebível.Ativo);
            Assert.Null(recebível.RowVersion);
            Assert.Same(parcela, recebível.Parcela);
        }

        [Fact]
        public void Produto_da_API_traz_tamanhos_e_relacionados_presos_ao_seu_id()
        {
            var dto = new ProdutoDTO
            {
                ProdutoId = 12345601, Título = "Anel", Descrição = "Prata", Preço = 80m, CódigoGrupo = 4,
                SubProdutos = new List<SubProdutoDTO> { new SubProdutoDTO { CódigoSubproduto = 1234560116, CódigoCompletoSubProduto = "1234561601", Tamanho = 16 } },
                ProdutosRelacionados = new List<ProdutoRelacionadoDTO> { new ProdutoRelacionadoDTO { CódigoProduto = 654321 } },
            };

            // Worked ids: Id keeps 12345601, and the expected CódigoProduto 123456 is that id
            // without its last two digits. CódigoGrupo 4 is expected as CódigoTipo. The size and
            // the related product are both expected to carry the parent's id 12345601.
            var produto = Mapper.Map<IList<Produto>>(new[] { dto }).Single();

            Assert.Equal(12345601, produto.Id);
            Assert.Equal(123456, produto.CódigoProduto);
            Assert.Equal(4, produto.CódigoTipo);
            Assert.Equal(80m, produto.PreçoOriginal);
            Assert.Equal((12345601L, "1234561601", 16), (produto.Tamanhos.Single().IdProduto, produto.Tamanhos.Single().CódigoCompletoProduto, produto.Tamanhos.Single().Tamanho));
            Assert.Equal((12345601L, 654321), (produto.Similares.Single().IdProdutoSimilar, produto.Similares.Single().CódigoProduto));
        }

        [Fact]
        public void Recebível_da_parcela_vai_à_tela_e_volta_sem_perder_a_sincronização()
        {
            var venda = new Venda { Id = Guid.NewGuid(), NomeCliente = "Bia" };
            // With two parcels of 60, the screen shows TotalParcelas 2 and ValorTotalParcela 60.
            // parcela.Venda is set by hand because the expected IdVenda and NomeCliente come from
            // that sale.
            venda.AtualizarParcelas(new[] { new VendaParcela { Id = Guid.NewGuid(), ValorParcela = 60m }, new VendaParcela { Id = Guid.NewGuid(), ValorParcela = 60m } });
            var parcela = venda.Parcelas[1];
            parcela.Venda = venda;
            var recebível = new VendaRecebível { IdParcela = parcela.Id, ValorRecebível = 35m, NúmeroRecebível = 2, RowVersion = "0B", Parcela = parcela,
                DataRecebimento = new DateTimeOffset(2026, 6, 10, 0, 0, 0, TimeSpan.FromHours(-3)) };

            var tela = Mapper.Map<RecebívelViewModel>(recebível);
            Assert.Equal((venda.Id, "Bia", 2, 60m, 35m), (tela.IdVenda, tela.NomeCliente, tela.TotalParcelas, tela.ValorTotalParcela, tela.ValorRecebível));
            // The offset date at −3 hours is expected as the plain DateTime 10/06/2026.
            Assert.Equal(new DateTime(2026, 6, 10), tela.DataRecebimento);

            tela.ValorRecebível = 20m;
            tela.ValorRecebido = 15m;
            // Mapping onto the existing receivable updates that instance in place. It takes
            // ValorRecebível 20 and keeps row version 0B and Ativo true. The same screen also
            // yields a VendaRecebido of 15 linked to the parcel and its sale.
            var salvo = Mapper.Map(tela, recebível);
            var recebido = Mapper.Map<VendaRecebido>(tela);
            Assert.Same(recebível, salvo);
            Assert.Equal((20m, "0B", true), (salvo.ValorRecebível, salvo.RowVersion, salvo.Ativo));
            Assert.Equal((parcela.Id, venda.Id, 15m), (recebido.IdParcela.Value, recebido.IdVenda, recebido.ValorRecebido));
        }

        [Fact]
        public void Produto_vira_view_model_criado_pelo_container_com_o_preço_final()
        {
            var produto = new Produto { Id = 12345601, CódigoProduto = 123456, Título = "Anel", PreçoOriginal = 100m, CorLetraSanto = new CorLetraSanto { Descrição = "Prata" } };
            // A 10% adjustment on 100 gives the final Preço 110, while PreçoOriginal stays 100.
            // The title joins Título with the CorLetraSanto description as "Anel Prata". The color
            // added to Cores is not expected in the view model, and ImagemPrincipal must be set.
            produto.DefinirConfiguraçãoPreço(new ConfiguraçãoPreço { PercentualReajuste = 10m });
            produto.Cores.Add(new Produto { Id = 12345602 });

            var vm = Mapper.Map<ProdutoViewModel>(produto);

            Assert.Equal((12345601L, 110m, 100m), (vm.IdProduto, vm.Preço, vm.PreçoOriginal));
            Assert.Equal("Anel Prata", vm.TítuloCompleto);
            Assert.True(vm.PossuiCustomizaçãoDePreçoAtiva);
            Assert.Empty(vm.Cores);
            Assert.NotNull(vm.ImagemPrincipal);
        }
    }
}
