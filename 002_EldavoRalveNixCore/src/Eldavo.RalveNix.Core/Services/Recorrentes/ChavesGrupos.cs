/*
 * Group keys for the recurring sync jobs. Each key is a suffix appended at compile time to one
 * common prefix, so SincronizadoresVenda equals "SincronizadoresGrupo.Venda". Changing
 * Sincronizadores changes every key in this class.
 */
namespace Eldavo.RalveNix.Core.Services.Recorrentes
{
    public static class ChavesGrupos
    {
        public const string Sincronizadores = "SincronizadoresGrupo";

        public const string SincronizadoresVenda = Sincronizadores + ".Venda";

        public const string SincronizadoresCliente = Sincronizadores + ".Cliente";

        public const string SincronizadoresEldavo = Sincronizadores + ".Eldavo";

        /// <summary>
        /// The value uses the accented suffix ".ProdutoPromoção", and lookups must use that exact
        /// text.
        /// </summary>
        public const string SincronizadoresPromoção = Sincronizadores + ".ProdutoPromoção";

        public const string SincronizadoresCatálogo = Sincronizadores + ".Catálogo";

        public const string SincronizadoresConfiguração = Sincronizadores + ".Configuração";

        public const string SincronizadoresConfiguraçãoPreço = Sincronizadores + ".ConfiguraçãoPreço";

        public const string SincronizadoresMinhaMaleta = Sincronizadores + ".MinhaMaleta";

        public const string SincronizadoresMinhaMaletaMovimento = Sincronizadores + ".MinhaMaletaMovimento";
    }
}
