using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaDeProdutosCollectionControle : ContentView
    {
        public ListaDeProdutosCollectionControle()
        {
            InitializeComponent();
        }
    }
}
