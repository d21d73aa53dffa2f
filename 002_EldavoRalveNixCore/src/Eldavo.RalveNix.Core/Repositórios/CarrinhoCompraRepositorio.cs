/*
 * Keeps a shopping-cart item list as JSON text under the "CarrinhoCompra" key of the application
 * store's property dictionary. SalvarCarrinho serializes the list and saves the properties.
 * ObterCarrinho deserializes it, returning an empty list when the store, its properties or the key
 * are absent. RemoverCarrinhos removes the key from the dictionary without calling
 * SavePropertiesAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Prism.AppModel;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class CarrinhoCompraRepositório : ICarrinhoCompraRepositório
    {
        private readonly IApplicationStore _applicationStore;

        public CarrinhoCompraRepositório(IApplicationStore applicationStore)
        {
            _applicationStore = applicationStore;
        }

        public async Task SalvarCarrinho(List<CarrinhoCompraItemViewModel> carrinho)
        {
            if (_applicationStore.Properties == null)
            {
                return;
            }
            var conteudo = JsonConvert.SerializeObject(carrinho);

            // Replaces any earlier cart, because the whole list is stored as a single string.
            _applicationStore.Properties["CarrinhoCompra"] = conteudo;

            await _applicationStore.SavePropertiesAsync();
        }

        public async Task<List<CarrinhoCompraItemViewModel>> ObterCarrinho()
        {
            if (_applicationStore == null || _applicationStore.Properties == null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new List<CarrinhoCompraItemViewModel>();
            }
            
            if (_applicationStore.Properties.ContainsKey("CarrinhoCompra"))
            {
                var listaCarrinho = _applicationStore.Properties["CarrinhoCompra"] as string;

                // A cart saved as null is serialized as the text null, and reading it back here
                // gives null rather than an empty list.
                var carrinho = JsonConvert.DeserializeObject<List<CarrinhoCompraItemViewModel>>(listaCarrinho);

                return carrinho;
            }
            
            return  new List<CarrinhoCompraItemViewModel>();
        }
        
        public void RemoverCarrinhos()
        {
            _applicationStore.Properties.Remove("CarrinhoCompra");
        }
    }
}
