/*
 * Declares the parameterless ContasAReceberPage constructor, which only calls the XAML-generated
 * InitializeComponent.
 */
using Eldavo.RalveNix.Core.DataContracts;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ContasAReceberPage : ContentPage
    {
        #region Constructors

        public ContasAReceberPage ()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods
        #endregion
    }
}
