/*
 * Gives the XAML-compiled promotion page a parameterless constructor that only builds its visual
 * tree from the page's markup.
 */
using Essential.Interfaces;
using Prism.Events;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamanimation.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromocaoPage : ContentPage
    {
        public PromocaoPage()
        {
            // Loads the compiled XAML and assigns named elements, so named controls stay null
            // until this call returns.
            InitializeComponent();
        }
    }
}
