/*
 * Plain data for one menu entry: target page or URL, label, and opening flags.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MenuDinâmicoItemViewModel
    {
        public string Endereço { get; set; }
        public string Label { get; set; }
        public bool EndereçoExterno { get; set; }
        public bool DeveAbrirLogado { get; set; }
    }
}
