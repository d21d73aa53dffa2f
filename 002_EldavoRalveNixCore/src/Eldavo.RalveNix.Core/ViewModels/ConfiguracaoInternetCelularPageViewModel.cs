/*
 * Exposes a Wi-Fi-only flag persisted through Xamarin.Essentials preferences under the
 * "SincProdutosSomenteWiFi" key. The constructor reads the stored value, defaulting to false, and
 * the toggle command writes the property's current value back.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    using System;
    using System.Windows.Input;
    using Prism.Mvvm;
    using Eldavo.RalveNix.Core.Resources;
    using Eldavo.RalveNix.Core.Services;
    using Xamarin.Essentials.Interfaces;
    using Xamarin.Forms;

    public class ConfiguracaoInternetCelularPageViewModel : BindableBase
    {
        private readonly IPreferences _preferences;

        private bool usarSomenteWiFi;
        private ICommand wiFiToggledCommand;

        public bool UsarSomenteWiFi
        {
            get
            {
                return this.usarSomenteWiFi;
            }

            set
            {
                if (this.usarSomenteWiFi == value)
                {
                    return;
                }

                this.usarSomenteWiFi = value;
                this.OnPropertyChanged(nameof(UsarSomenteWiFi));
            }
        }

        public ICommand WiFiToggledCommand
        {
            get
            {
                return this.wiFiToggledCommand;
            }

            set
            {
                if (object.Equals(this.wiFiToggledCommand, value))
                {
                    return;
                }

                this.wiFiToggledCommand = value;
                this.OnPropertyChanged(nameof(WiFiToggledCommand));
            }
        }

        public ConfiguracaoInternetCelularPageViewModel(IPreferences preferences)
        {
            _preferences = preferences;
            this.WiFiToggledCommand = new Command(AtualizarOpçãoWiFi);
            // This is loaded after the command is created, and the setter itself never writes the
            // preference.
            this.UsarSomenteWiFi = _preferences.Get("SincProdutosSomenteWiFi", false);
        }

        private void AtualizarOpçãoWiFi()
        {
            // Saves whatever UsarSomenteWiFi holds when the command runs, so the bound toggle must
            // have updated the property first. The key must match the one read in the constructor.
            _preferences.Set("SincProdutosSomenteWiFi", this.UsarSomenteWiFi);
        }
    }
}
