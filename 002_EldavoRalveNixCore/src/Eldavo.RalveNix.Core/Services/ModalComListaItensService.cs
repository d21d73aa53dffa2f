/*
 * Shows the given strings as an action sheet on the current Prism application's main page and
 * returns the text of the button the user taps.
 */
using Prism;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Eldavo.RalveNix.Core.Services
{
    public class ModalComListaItensService
    {
        public virtual async Task<string> ExibirModal(List<string> dados, string tituloModal, string rótuloBotãoCancelar)
        {
            // Passing null as the destruction label means the sheet has no destructive button.
            var result = await Prism.PrismApplicationBase.Current.MainPage.DisplayActionSheet(tituloModal, rótuloBotãoCancelar, null, dados.ToArray());
            return result;
        }
    }
}
