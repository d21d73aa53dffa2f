/*
 * Keeps a CarrinhoViewModel object directly in the application store's property dictionary under
 * "Carrinho", with no serialization and no SavePropertiesAsync call. When Properties is null, each
 * method does nothing and returns null or false where it returns a value.
 */
using System.Collections.Generic;
using Prism.AppModel;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class CarrinhoRepositório : ICarrinhoRepositório
    {
        private readonly IApplicationStore _applicationStore;

        public CarrinhoRepositório(IApplicationStore applicationStore)
        {
            _applicationStore = applicationStore;
        }

        public void SalvarCarrinho(CarrinhoViewModel carrinho)
        {
            if (_applicationStore.Properties != null)
            {
                _applicationStore.Properties["Carrinho"] = carrinho;
            }
        }

        public CarrinhoViewModel ObterCarrinho()
        {
            if (_applicationStore.Properties != null && _applicationStore.Properties.ContainsKey("Carrinho"))
            {
                // The as cast yields null if the stored value is not a CarrinhoViewModel.
                return _applicationStore.Properties["Carrinho"] as CarrinhoViewModel;
            }

            return null;
        }
        
        public bool RemoverCarrinhos()
        {
            if (_applicationStore.Properties == null)
            {
                return false;
            }

            // Returns false when the key was not present.
            return _applicationStore.Properties.Remove("Carrinho");
        }
    }
}
