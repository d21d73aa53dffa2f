/*
 * Binds one family's code, description and price-configuration flag, with each setter raising
 * PropertyChanged only when the value differs; Newtonsoft.Json reads the code and description from
 * the keys "codigoFamilia" and "descricao".
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FamiliaAlteracaoPrecoViewModel : BindableObject
    {
        private int id;

        [JsonProperty("codigoFamilia")]
        public int Id
        {
            get { return id; }
            set
            {
                // Because unchanged values return early, assigning 0 to a new instance, whose
                // field already holds 0, raises no notification.
                if (id == value)
                {
                    return;
                }

                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private string _descrição;

        [JsonProperty("descricao")]
        public string Descrição
        {
            get { return _descrição; }
            set
            {
                if (String.Equals( _descrição, value, StringComparison.Ordinal) )
                {
                    return;
                }

                _descrição = value;
                OnPropertyChanged(nameof(Descrição));
            }
        }

        private bool temConfiguracaoDePreco;

        public FamiliaAlteracaoPrecoViewModel()
        {
        }

        /// <summary>
        /// Having no JsonProperty attribute, this flag is matched by Newtonsoft.Json under its own
        /// property name.
        /// </summary>
        public bool TemConfigracaoDePreco
        {
            get { return temConfiguracaoDePreco; }
            set 
            {
                if (temConfiguracaoDePreco == value)
                {
                    return;
                }

                temConfiguracaoDePreco = value;

                OnPropertyChanged(nameof(TemConfigracaoDePreco));
            }
        }
    }
}
