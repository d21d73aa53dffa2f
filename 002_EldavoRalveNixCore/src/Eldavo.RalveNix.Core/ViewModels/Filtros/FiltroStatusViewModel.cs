/*
 * Plain selectable status filter entry: id, display name and selection flag.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroStatusViewModel
    {
        public int Id { get; set; }
        public string NomeStatus { get; set; }
        public bool EstáSelecionado { get; set; }
    }
}
