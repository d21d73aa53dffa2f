/*
 * Shows a text-entry prompt on the current Prism application's main page and returns what the user
 * typed, as given by Xamarin.Forms DisplayPromptAsync.
 */
using Prism;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Services
{
    public class ModalComCampoDeTextoService
    {
        public virtual async Task<string> ExibirModal(string tituloModal, string rótuloBotãoConfirmação, string rótuloBotãoCancelar, string placeholder = null)
        {
            // The message argument is null, so the prompt shows only the title.
            var promptResult = await Prism.PrismApplicationBase.Current.MainPage.DisplayPromptAsync(tituloModal, null, rótuloBotãoConfirmação, rótuloBotãoCancelar, placeholder);
            return promptResult;
        }
    }
}
