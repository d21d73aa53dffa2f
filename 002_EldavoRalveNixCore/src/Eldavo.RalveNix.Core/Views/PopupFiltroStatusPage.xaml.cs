/*
 * Code-behind for a popup page whose layout comes from compiled XAML; it adds no logic beyond
 * loading that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Eldavo.RalveNix.Core.ViewModels;
using MvvmHelpers;
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Enums;

namespace Eldavo.RalveNix.Core.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFiltroStatusPage : PopupPage
    {
        public PopupFiltroStatusPage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this call
            // runs.
            InitializeComponent();
        }
	}
}
