/*
 * Reports whether any of twelve synchronizable repositories holds records still waiting to be
 * synchronized. Each repository is asked through the same ObterRegistrosComSincronizaçãoPendente
 * call. The calls are awaited one after another. All twelve queries run on every call, even when
 * the first one already finds pending records, because each result is stored before the final OR
 * is evaluated. The answer is true when at least one repository returns any record, and false only
 * when all twelve return none.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services
{
    public class InformaçõesSincronizaçõesPendentesService
    {
        /// <summary>
        /// Each field wraps one entity type behind the same generic interface. The class uses them
        /// only to ask for pending records and never writes through them.
        /// </summary>
        private readonly IRepositórioSincronizável<CatálogoPersonalizado> _catálogoPersonalizadoRepositório;
        private readonly IRepositórioSincronizável<CatálogoPersonalizadoProduto> _catálogoPersonalizadoProdutoRepositório;
        private readonly IRepositórioSincronizável<MinhaMaletaProduto> _minhaMaletaProdutoRepositório;
        private readonly IRepositórioSincronizável<Cliente> _clientesRepositório;
        private readonly IRepositórioSincronizável<VendaRecebível> _recebíveisRepositório;
        private readonly IRepositórioSincronizável<VendaRecebido> _recebidosRepositório;
        private readonly IRepositórioSincronizável<Venda> _vendasRepositório;
        private readonly IRepositórioSincronizável<VendaProduto> _vendaProdutosRepositório;
        private readonly IRepositórioSincronizável<VendaParcela> _vendaParcelasRepositório;
        private readonly IRepositórioSincronizável<ProdutoPromoção> _produtoPromoçãoRepositório;
        private readonly IRepositórioSincronizável<ConfiguraçãoPreçoProduto> _configuraçãoPreçoProdutoRepositório;
        private readonly IRepositórioSincronizável<ConfiguraçãoPreço> _configuraçãoPreçoRepositório;

        /// <summary>
        /// The parameter order differs from the field order: minha maleta is the eleventh parameter
        /// and configuração preço the last. Each parameter has a distinct generic type argument, so
        /// passing arguments in the wrong order fails to compile instead of silently swapping
        /// repositories.
        /// </summary>
        public InformaçõesSincronizaçõesPendentesService(IRepositórioSincronizável<CatálogoPersonalizado> catálogoPersonalizadoRepositório, IRepositórioSincronizável<CatálogoPersonalizadoProduto> catálogoPersonalizadoProdutoRepositório, IRepositórioSincronizável<Cliente> clientesRepositório, IRepositórioSincronizável<VendaRecebível> recebíveisRepositório, IRepositórioSincronizável<VendaRecebido> recebidosRepositório, IRepositórioSincronizável<Venda> vendasRepositório, IRepositórioSincronizável<VendaProduto> vendaProdutosRepositório, IRepositórioSincronizável<VendaParcela> vendaParcelasRepositório, IRepositórioSincronizável<ProdutoPromoção> produtoPromoçãoRepositório, IRepositórioSincronizável<ConfiguraçãoPreçoProduto> configuraçãoPreçoProdutoRepositório, IRepositórioSincronizável<MinhaMaletaProduto> minhaMaletaProdutoRepositório, IRepositórioSincronizável<ConfiguraçãoPreço> configuraçãoPreçoRepositório)
        {
            _catálogoPersonalizadoRepositório = catálogoPersonalizadoRepositório;
            _catálogoPersonalizadoProdutoRepositório = catálogoPersonalizadoProdutoRepositório;
            _clientesRepositório = clientesRepositório;
            _recebíveisRepositório = recebíveisRepositório;
            _recebidosRepositório = recebidosRepositório;
            _vendasRepositório = vendasRepositório;
            _vendaProdutosRepositório = vendaProdutosRepositório;
            _vendaParcelasRepositório = vendaParcelasRepositório;
            _produtoPromoçãoRepositório = produtoPromoçãoRepositório;
            _configuraçãoPreçoProdutoRepositório = configuraçãoPreçoProdutoRepositório;
            _minhaMaletaProdutoRepositório = minhaMaletaProdutoRepositório;
            _configuraçãoPreçoRepositório = configuraçãoPreçoRepositório;
        }

        /// <summary>
        /// Covering a new synchronizable entity needs four changes here: a field, a constructor
        /// parameter with its assignment, a query line, and a term in the returned OR. Missing the
        /// last change means the entity's pending records are fetched but never affect the result.
        /// </summary>
        public virtual async Task<bool> PossuiRegistrosPendentesDeSincronização()
        {
            // Because the awaits run in sequence, the total time is the sum of all twelve queries.
            // If any query throws, the exception propagates and no answer is returned, even if an
            // earlier repository already had pending records.
            var possuiMinhaMaletaPendentes = (await _minhaMaletaProdutoRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiCatálogosPendentes = (await _catálogoPersonalizadoRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiProdutosCatálogosPendentes = (await _catálogoPersonalizadoProdutoRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiClientesPendentes = (await _clientesRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiRecebíveisPendentes = (await _recebíveisRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiRecebidosPendentes = (await _recebidosRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiVendasPendentes = (await _vendasRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiVendaProdutosPendentes = (await _vendaProdutosRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiVendaParcelasPendentes = (await _vendaParcelasRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiProdutoPromoçãoPendente = (await _produtoPromoçãoRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiConfiguraçãoPreçoProdutoPendente = (await _configuraçãoPreçoProdutoRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();
            var possuiConfiguraçãoPreçoPendente = (await _configuraçãoPreçoRepositório.ObterRegistrosComSincronizaçãoPendente()).Any();

            // This OR lists the flags in a different order from the queries. That has no effect on
            // the result, and since every value is already computed, short-circuiting here saves
            // no repository work.
            return possuiCatálogosPendentes || 
                   possuiProdutosCatálogosPendentes || 
                   possuiClientesPendentes || 
                   possuiRecebíveisPendentes || 
                   possuiRecebidosPendentes || 
                   possuiVendasPendentes || 
                   possuiVendaProdutosPendentes || 
                   possuiVendaParcelasPendentes || 
                   possuiProdutoPromoçãoPendente || 
                   possuiMinhaMaletaPendentes || 
                   possuiConfiguraçãoPreçoProdutoPendente || 
                   possuiConfiguraçãoPreçoPendente;
        }
    }
}
