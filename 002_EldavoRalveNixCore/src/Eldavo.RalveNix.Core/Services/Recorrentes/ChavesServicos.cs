/*
 * Identifiers for the recurring sync jobs, one const string for each synced data set. Most values
 * follow the pattern <Entidade>Job. The product-promotion and both my-bag values also carry a
 * "Sincronização" prefix, so a value cannot be derived from its member name. Several values
 * contain accented characters and must be matched exactly.
 */
namespace Eldavo.RalveNix.Core.Services.Recorrentes
{
    public static class ChavesServiços
    {
        public const string SincronizaçãoVendas = "VendasJob";

        public const string SincronizaçãoVendaProdutos = "VendaProdutosJob";

        public const string SincronizaçãoVendaParcelas = "VendaParcelasJob";

        public const string SincronizaçãoVendaRecebíveis = "VendaRecebíveisJob";

        public const string SincronizaçãoVendaRecebidos = "VendaRecebidosJob";

        /// <summary>
        /// The value is singular ("VendaLinkDePagamentoJob") although the member name is plural.
        /// </summary>
        public const string SincronizaçãoVendaLinksDePagamento = "VendaLinkDePagamentoJob";

        public const string SincronizaçãoClientes = "ClientesJob";

        public const string SincronizaçãoProdutosResumidos = "ProdutosResumidosJob";

        public const string SincronizaçãoProdutoPromoção = "SincronizaçãoProdutoPromoçãoJob";

        public const string SincronizaçãoCatálogosPersonalizados = "CatálogosPersonalizadosJob";

        public const string SincronizaçãoCatálogoPersonalizadoProdutos = "CatálogoPersonalizadoProdutosJob";

        public const string SincronizaçãoConfiguraçãoPreçoProdutos = "ConfiguraçãoPreçoProdutosJob";

        public const string SincronizaçãoConfiguraçãoPreço = "ConfiguraçãoPreçoJob";

        public const string SincronizaçãoMinhaMaletaProdutos = "SincronizaçãoMinhaMaletaProdutosJob";
        public const string SincronizaçãoMinhaMaletaMovimento = "SincronizaçãoMinhaMaletaMovimentoJob";
    }
}
