using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    /// <summary>
    /// Radio-button style selection: at most one ItemSelecionado, and its EstáSelecionado flag is
    /// set along with it. Options can be loaded on demand through CarregadorOpções.
    /// </summary>
    public class ControladorSeleçãoÚnica : BindableBase
    {
        private IEnumerable<IRadioButtonItem> opções;
        public IEnumerable<IRadioButtonItem> Opções
        {
            get => opções;
            set
            {
                if (opções == value) return;

                opções = value;

                OnPropertyChanged(nameof(Opções));
            }
        }

        /// <summary>
        /// True whenever an item is set, whether or not that item is enabled.
        /// </summary>
        public bool PossuiItemSelecionado => ItemSelecionado != default;

        private IRadioButtonItem itemSelecionado;
        public virtual IRadioButtonItem ItemSelecionado
        {
            get => itemSelecionado;
            private set
            {
                if (itemSelecionado == value) return;

                itemSelecionado = value;

                OnPropertyChanged(nameof(PossuiItemSelecionado));
                OnPropertyChanged(nameof(ItemSelecionado));
            }
        }

        private Func<Task<IEnumerable<IRadioButtonItem>>> carregadorOpções;
        public Func<Task<IEnumerable<IRadioButtonItem>>> CarregadorOpções
        {
            get => carregadorOpções;
            set
            {
                if (carregadorOpções == value) return;

                carregadorOpções = value;

                OnPropertyChanged(nameof(CarregadorOpções));
            }
        }

        public ControladorSeleçãoÚnica()
        {
            Opções = new List<IRadioButtonItem>();
        }

        public async Task Inicializar()
        {
            // Loads only while the option list is empty and a loader is set. A null option list
            // makes the comparison false, so loading is skipped.
            if (Opções?.Any() == false && CarregadorOpções != default)
            {
                // Carregar as opções do filtro:
                Opções = await CarregadorOpções();
            }
        }

        public virtual void AtualizarSeleção(INavigationParameters navigationParameters, TipoPopupLista tipoPopupLista)
        {
            // A missing parameter yields default, which skips the update below.
            var radioButtonListItemSelecionado = navigationParameters.GetValueOrDefault<IRadioButtonItem>("RadioButtonListItemSelecionado");

            // The result is applied only when it came from the popup type passed in. Results meant
            // for other lists are ignored.
            if (navigationParameters.GetValueOrDefault<TipoPopupLista>("TipoPopupLista") == tipoPopupLista &&
                radioButtonListItemSelecionado != default)
            {
                ItemSelecionado = radioButtonListItemSelecionado;
                radioButtonListItemSelecionado.EstáSelecionado = true;
            }
        }

        /// <summary>
        /// Define de forma programada a seleção.
        /// </summary>
        /// <param name="chaveOpção">Chave da opção a ser selecionada</param>
        public virtual void SelecionarOpção(object chaveOpção)
        {
            // Clearing first means an unknown key leaves nothing selected rather than keeping the
            // previous item.
            LimparSeleção();

            // Keys are compared with object.Equals, so the type must match exactly. For example, a
            // boxed int key does not equal the long value 5L.
            ItemSelecionado = Opções.FirstOrDefault(x => x.Chave.Equals(chaveOpção));

            if (ItemSelecionado != default)
            {
                ItemSelecionado.EstáSelecionado = true;
            }
        }

        /// <summary>
        /// Remove todas as seleções de opção.
        /// </summary>
        public void LimparSeleção()
        {
           // Going through the setter raises PossuiItemSelecionado and ItemSelecionado before the
           // options are unchecked.
           ItemSelecionado = default;

            foreach (var item in Opções)
            {
                item.EstáSelecionado = false;
            }
        }

        /// <summary>
        /// Desabilita uma opção.
        /// O item ficará com a apresentação diferenciada, bem como não será possível seleciona-lo.
        /// </summary>
        /// <param name="chaveOpção">Chave da opção a ser desabilitada</param>
        public virtual void DesabilitarOpção(object chaveOpção)
        { 
            // Only the first option with a matching key is changed. An unknown key does nothing.
            var item = Opções.FirstOrDefault(x => x.Chave.Equals(chaveOpção));

            if (item != default)
            {
                item.EstáHabilitado = false; 
            }            
        }

        /// <summary>
        /// Habilita uma opção, que fora desabilitada anteriormente.
        /// Após esta habilitação, o item volta a apresentar a aparencia original e passa a ser seleciondo novamente.
        /// </summary>
        /// <param name="chaveOpção">Chave da opção a ser habilitada</param>
        public void HabilitarOpção(object chaveOpção)
        {
            var item = Opções.FirstOrDefault(x => x.Chave.Equals(chaveOpção));

            if (item != default)
            {
                item.EstáHabilitado = true;
            }
        }

        /// <summary>
        /// Reabilita todas as opções.
        /// Após esta habilitação, os itens voltam a apresentar a aparencia original e passam a ser seleciondos normalemnte.
        /// </summary>
        public virtual void ReabilitarTodasAsOpções()
        {
            foreach (var item in Opções)
            {
                item.EstáHabilitado = true;
            }
        }
    }
}
