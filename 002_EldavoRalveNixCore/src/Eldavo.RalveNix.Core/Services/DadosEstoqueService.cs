/*
 * Fills product view models with stock figures by combining distributor stock from the API with
 * quantities from the IMinhaMaletaRepositório store. The single-product path writes the result
 * into the given ProdutoViewModel and its subproducts. The batch path returns a list of
 * DadosEstoqueViewModel. When the device is offline, the API batch is empty, or an exception
 * occurs, placeholder entries carrying only the product id stand in for API data. Exceptions go to
 * App Center Crashes and are not rethrown.
 */
using AutoMapper;
using Microsoft.AppCenter.Crashes;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services
{
    public class DadosEstoqueService : IDadosEstoqueService
    {
        private readonly IEldavoAPIService _apiService;
        private readonly IMapper _mapper;
        private readonly IConnectivity _connectivity;
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;

        public DadosEstoqueService(IEldavoAPIService apiService, IMapper mapper,
            IConnectivity connectivity, IMinhaMaletaRepositório minhaMaletaRepositório)
        {
            _apiService = apiService;
            _mapper = mapper;
            _connectivity = connectivity;
            _minhaMaletaRepositório = minhaMaletaRepositório;
        }

        public async Task<ProdutoViewModel> ObterDadosDoEstoque(ProdutoViewModel produto, bool carregarDadosSubprodutos = false)
        {
            try
            {
                // This starting instance is replaced by one of the two branches below.
                EstoqueDistribuidorDTO dadosEstoque = new EstoqueDistribuidorDTO();

                if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    dadosEstoque = await _apiService.ObterDadosEstoqueDoProdutoESubProdutos(produto.IdProduto, carregarDadosSubprodutos);
                }
                else
                {
                    // Offline, a placeholder DTO holding only the product id stands in for API
                    // data, so the local quantities are still merged.
                    dadosEstoque = EstoqueDistribuidorDTO.CriarApenasComProdutoId(produto.IdProduto);
                }               
                var minhaMaletaProdutos = await _minhaMaletaRepositório.ObterProdutoCompletoDaMaleta(produto.IdProduto);
                // The helper mutates produto in place, so its return value is not needed here.
                PreencherDadosDoEstoqueDoProduto(dadosEstoque, produto, minhaMaletaProdutos);

                return produto;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // The fallback passes an empty list instead of reading the repository, so after an
                // exception the product gets a placeholder with no local quantities.
                return PreencherDadosDoEstoqueDoProduto(EstoqueDistribuidorDTO.CriarApenasComProdutoId(produto.IdProduto), produto, new List<Models.MinhaMaletaProduto>());
            }
        }

        public async Task<List<DadosEstoqueViewModel>> ObterDadosDoEstoqueEmLote(List<long> idProdutos, CancellationToken cancellationToken, bool carregarDadosSubprodutos = false)
        {
            List<EstoqueDistribuidorDTO> dadosEstoque = new List<EstoqueDistribuidorDTO>();
			
			try
			{
				if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
				{
					dadosEstoque = await _apiService.ObterDadosEstoqueDosProdutosESubProdutosEmLote(idProdutos, cancellationToken, carregarDadosSubprodutos);
					
					// A cancellation after the API call returns null rather than the placeholder
					// list, so callers must handle null.
					if (cancellationToken.IsCancellationRequested) return null;

					List<DadosEstoqueViewModel> dadosEstoqueViewModel = new List<DadosEstoqueViewModel>();

					// An empty API result skips this block and falls through to the placeholder
					// path below.
					if (dadosEstoque.Any())
					{
                        dadosEstoqueViewModel = _mapper.Map<List<DadosEstoqueViewModel>>(dadosEstoque);
                        var minhaMaletaProdutos = await _minhaMaletaRepositório.ObterDadosDoEstoqueEmLote(idProdutos);

						foreach (var item in minhaMaletaProdutos)
						{
							// Local records are matched to stock entries by product id with
							// FirstOrDefault. Records whose id has no stock entry are ignored.
							var dadosProdutoLocalizado = dadosEstoqueViewModel.FirstOrDefault(x => x.ProdutoId == item.IdProduto);
							
							if (dadosProdutoLocalizado is not null)
							{
								dadosProdutoLocalizado.AdcionarEstoqueMinhaMaleta(item.CodigoProdutoCompleto, item.QuantidadeProduto, carregarDadosSubprodutos);
							}
						}
						return dadosEstoqueViewModel;
					}
				}
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
			}

			// This line is reached when the device is offline, when the API returned no entries,
			// or after an exception. At that point dadosEstoque holds whatever the API call had
			// assigned, and placeholders for every requested id are appended to it.
			var dadosEstoqueRetorno = await RetornarDadosEstoqueVazioPreenchidoComIdProduto(idProdutos, dadosEstoque, carregarDadosSubprodutos);
			return dadosEstoqueRetorno;
        }

		private async Task<List<DadosEstoqueViewModel>> RetornarDadosEstoqueVazioPreenchidoComIdProduto(List<long> idProdutos, List<EstoqueDistribuidorDTO> dadosEstoque, bool carregarDadosSubprodutos)
		{
			// Appends one placeholder per id, mutating the list in place. For ids [5, 9] and an
			// empty list, the result has two entries.
			PreencherListaDeDadosEstoqueDTOComEstoqueVazionPreenchidoComId(dadosEstoque, idProdutos);

			var dadosEstoqueViewModel = _mapper.Map<List<DadosEstoqueViewModel>>(dadosEstoque);
			var minhaMaletaProdutos = await _minhaMaletaRepositório.ObterDadosDoEstoqueEmLote(idProdutos);

			foreach (var item in minhaMaletaProdutos)
			{
				var dadosProdutoLocalizado = dadosEstoqueViewModel.FirstOrDefault(x => x.ProdutoId == item.IdProduto);

				if (dadosProdutoLocalizado is not null)
				{
					dadosProdutoLocalizado.AdcionarEstoqueMinhaMaleta(item.CodigoProdutoCompleto, item.QuantidadeProduto, carregarDadosSubprodutos);
				}
			}

			return dadosEstoqueViewModel;
		}

		private void PreencherListaDeDadosEstoqueDTOComEstoqueVazionPreenchidoComId(List<EstoqueDistribuidorDTO> estoques, List<long> idsProduto)
        {
            idsProduto.ForEach(id => 
            {
                estoques.Add(EstoqueDistribuidorDTO.CriarApenasComProdutoId(id));
            });
        }

        /// <summary>
        /// Maps the DTO and adds each local record with subproduct loading forced to true. It then
        /// assigns the result to produto.DadosEstoque and returns the same produto instance.
        /// </summary>
        private ProdutoViewModel PreencherDadosDoEstoqueDoProduto(EstoqueDistribuidorDTO dadosEstoqueDTO, ProdutoViewModel produto, List<Models.MinhaMaletaProduto> minhaMaletaProduto)
        {
            var dadosEstoque = _mapper.Map<DadosEstoqueViewModel>(dadosEstoqueDTO);
            minhaMaletaProduto.ForEach(s =>
            {
                dadosEstoque.AdcionarEstoqueMinhaMaleta(s.CodigoProdutoCompleto, s.QuantidadeProduto, true);
            });
            produto.DadosEstoque = dadosEstoque;

            // Vinculando o estoque ao subproduto
            if (dadosEstoque.EstoqueDistribuidorSubproduto.Any())
            {
                foreach (var item in dadosEstoque.EstoqueDistribuidorSubproduto)
                {
                    // Subproducts are matched by CódigoSubproduto. Stock rows with no matching
                    // subproduct are skipped, and when several subproducts share a code only the
                    // first one receives the stock.
                    var subproduto = produto.Subprodutos.FirstOrDefault(x => x.CódigoSubproduto == item.CódigoSubproduto);
                    if (subproduto is not null)
                    {
                        subproduto.Estoque = item;
                    }
                }
            }

            return produto;
        }
    }
}
