/*
 * Plain settable holder for one filter option: its Id, label, owning filter root, control kind,
 * and an optional Valor that defaults to null.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroTodosViewModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string RootFiltro { get; set; }
        public string RootTipo { get; set; }
        public string Valor { get; set; }

        public FiltroTodosViewModel(int id, string nome, string rootFiltro, string rootTipo, string valor = null)
        {
            Id = id;
            Nome = nome;
            RootFiltro = rootFiltro;
            RootTipo = rootTipo;
            Valor = valor;
        }
    }

}
