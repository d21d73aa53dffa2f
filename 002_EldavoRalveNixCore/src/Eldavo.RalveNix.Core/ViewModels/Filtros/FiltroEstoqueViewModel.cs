/*
 * Plain selectable stock filter entry: id, display name and selection flag.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroEstoqueViewModel
    {
        public int Id { get; set; }
        public string NomeEstoque { get; set; }
        public bool EstáSelecionado { get; set; }
    }
}
