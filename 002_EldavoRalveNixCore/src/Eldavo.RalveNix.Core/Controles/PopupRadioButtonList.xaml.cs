/*
 * A popup page that, each time it appears, sets each RadioButton directly inside bindableLayout to
 * the platform's Body named font size.
 */
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Pages;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupRadioButtonList : PopupPage
    {
        public PopupRadioButtonList()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // If Children is null, the null-conditional makes the whole result null, which the
            // next line handles.
            var radioButtons = bindableLayout.Children?.OfType<RadioButton>().ToList();

            if (radioButtons == null) return;

            foreach (var radioButton in radioButtons)
            {
                // The size is looked up per button because GetNamedSize takes the target element.
                var tamanhoFonte = Device.GetNamedSize(NamedSize.Body, radioButton);

                radioButton.TextFontSize = tamanhoFonte;
            }
        }
    }
}
