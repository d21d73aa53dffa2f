/*
 * Builds the per-item view for two product-image data templates on a product details page. Each
 * item becomes a 60x60 cached image bound to the item's ImagemPrincipal, drawn rounded with a
 * border, that runs a page command when tapped. Both template classes hand their parentValues to
 * the same factory, which searches them for the element named "detalhesPage" to use as the
 * command's binding source.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoPage : ContentPage
    {
        /// <summary>
        /// Walks parentValues in order and returns the first element found under that name in any
        /// of their name scopes; entries that are not BindableObject or have no name scope are
        /// skipped, and null is returned when nothing matches.
        /// </summary>
        private static object BuscarReferencia(object[] parentValues, string nome)
        {
            foreach (var valor in parentValues)
            {
                if (valor is BindableObject objeto)
                {
                    var encontrado = NameScope.GetNameScope(objeto)?.FindByName(nome);
                    if (encontrado != null)
                        return encontrado;
                }
            }
            return null;
        }

        private static CachedImage CriarImagemProduto(object[] parentValues)
        {
            var imagem = new CachedImage
            {
                WidthRequest = 60d,
                HeightRequest = 60d,
                CacheDuration = TimeSpan.FromDays(1)
            };
            imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
            imagem.Transformations.Add(new RoundedTransformation
            {
                BorderHexColor = "#AFA79F",
                BorderSize = 10d,
                Radius = 50d
            });

            var toque = new TapGestureRecognizer();
            // The command is read from the page's BindingContext, not the item's, because the
            // item's own context is the product.
            toque.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.EscolherProdutoCommand", source: BuscarReferencia(parentValues, "detalhesPage")));
            // The "." path passes the tapped item itself as the command parameter.
            toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            imagem.GestureRecognizers.Add(toque);

            return imagem;
        }

        private sealed partial class PrimeiraImagemProdutoTemplate
        {
            internal object LoadDataTemplate()
            {
                return CriarImagemProduto(parentValues);
            }
        }

        private sealed class SegundaImagemProdutoTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, since BuscarReferencia iterates it.
            /// </summary>
            internal object[] parentValues;
            internal DetalhesProdutoPage root;

            public SegundaImagemProdutoTemplate()
            {
            }

            internal object LoadDataTemplate()
            {
                return CriarImagemProduto(parentValues);
            }
        }
    }
}
