/*
 * Groups receivables under a title for binding and exposes their collection and a computed total;
 * AtualizarRecebíveis takes a fresh collection from the matching group in another list.
 */
using MvvmHelpers;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels
{

    public class GrupoRecebíveisViewModel : BindableBase
    {
        private string _título;
        private ObservableRangeCollection<RecebívelViewModel> _recebíveis;

        public string Título
        {
            get => _título;
            set
            {
                if (string.Equals(_título, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _título = value;
                RaisePropertyChanged(nameof(Título));
            }
        }

        public ObservableRangeCollection<RecebívelViewModel> Recebíveis
        {
            get => _recebíveis;
            set
            {
                if (Equals(_recebíveis, value))
                {
                    return;
                }

                _recebíveis = value;
                // TotalRecebíveis is notified as well, because it is recomputed from this
                // collection on every read.
                RaisePropertyChanged(nameof(TotalRecebíveis));
                RaisePropertyChanged(nameof(Recebíveis));
            }
        }

        /// <summary>
        /// Sum of ValorRecebível over the current collection; an empty collection gives 0.
        /// </summary>
        public decimal TotalRecebíveis => Recebíveis.Sum(x => x.ValorRecebível);

        public GrupoRecebíveisViewModel()
        {
            Recebíveis = new ObservableRangeCollection<RecebívelViewModel>();
        }

        public void AtualizarRecebíveis(IList<GrupoRecebíveisViewModel> gruposRecebíveis)
        {
            // Matches on exact Título and takes the first match; with no match the current
            // collection stays. The matched group's collection instance is adopted, so both groups
            // then share the same collection.
            var grupoRecebíveis = gruposRecebíveis.FirstOrDefault(x => x.Título == Título);
            if (grupoRecebíveis != null)
            {
                Recebíveis = grupoRecebíveis.Recebíveis;
            }
        }
    }
}
