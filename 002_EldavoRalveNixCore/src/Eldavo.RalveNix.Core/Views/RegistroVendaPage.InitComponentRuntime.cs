/*
 * Loads the sale-registration page's XAML at runtime, keeps references to its named elements, and
 * provides static accessors that read or write values along paths starting at a
 * RegistroVendaPageViewModel. Tuple-returning getters give the value with true when every object
 * on the path exists, and the default value with false otherwise. Setters drop the assignment when
 * the path is broken. AnimacaoTotal animates the total label between two cart values and then
 * hands the label back to a binding on Carrinho.ValorOriginalVenda.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmHelpers;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class RegistroVendaPage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // The XAML must be loaded before the FindByName lookups, because the named elements
            // exist only once it has been parsed.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(RegistroVendaPage));

            // Each lookup uses the x:Name from the XAML, so renaming an element there without
            // changing it here leaves the field unresolved.
            registroVendaPage =
                this.FindByName<ContentPage>("registroVendaPage");

            listaProdutos =
                this.FindByName<ListView>("listaProdutos");

            total =
                this.FindByName<Label>("total");
        }

        /// <summary>
        /// The flag separates a broken path from a real null value: with a non-null root but a null
        /// Carrinho, the result is (null, false).
        /// </summary>
        static System.ValueTuple<ObservableRangeCollection<VendaProdutoViewModel>, bool> GetProdutos1(RegistroVendaPageViewModel root)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    return (o1.Produtos, true);
                }
            }
            return default;
        }

        /// <summary>
        /// A null root or a null Carrinho makes the write a silent no-op with no exception.
        /// </summary>
        static void SetProdutos1(RegistroVendaPageViewModel root, ObservableRangeCollection<VendaProdutoViewModel> value)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    o1.Produtos = value;
                }
            }
        }

        static object GetContexto1(RegistroVendaPageViewModel root)
        {
            return root;
        }

        /// <summary>
        /// Unlike the tuple getters, this has no null check, so a null root throws
        /// NullReferenceException.
        /// </summary>
        static object GetCarrinho1(RegistroVendaPageViewModel root)
        {
            return root.Carrinho;
        }

        /// <summary>
        /// The path is one level deep, so only root needs checking.
        /// </summary>
        static System.ValueTuple<ICommand, bool> GetAbrirBuscaProdutosVendaCommand(RegistroVendaPageViewModel root)
        {
            if (root != null)
            {
                return (root.AbrirBuscaProdutosVendaCommand, true);
            }
            return default;
        }

        static object GetContexto2(RegistroVendaPageViewModel root)
        {
            return root;
        }

        /// <summary>
        /// Follows the same path and null handling as GetProdutos1, once more for another binding.
        /// </summary>
        static System.ValueTuple<ObservableRangeCollection<VendaProdutoViewModel>, bool> GetProdutos2(RegistroVendaPageViewModel root)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    return (o1.Produtos, true);
                }
            }
            return default;
        }

        /// <summary>
        /// Behaves the same as SetProdutos1.
        /// </summary>
        static void SetProdutos2(RegistroVendaPageViewModel root, ObservableRangeCollection<VendaProdutoViewModel> value)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    o1.Produtos = value;
                }
            }
        }

        static object GetContexto3(RegistroVendaPageViewModel root)
        {
            return root;
        }

        static object GetCarrinho2(RegistroVendaPageViewModel root)
        {
            return root.Carrinho;
        }

        /// <summary>
        /// Behaves the same as GetProdutos1.
        /// </summary>
        static System.ValueTuple<ObservableRangeCollection<VendaProdutoViewModel>, bool> GetProdutos3(RegistroVendaPageViewModel root)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    return (o1.Produtos, true);
                }
            }
            return default;
        }

        /// <summary>
        /// Behaves the same as SetProdutos1.
        /// </summary>
        static void SetProdutos3(RegistroVendaPageViewModel root, ObservableRangeCollection<VendaProdutoViewModel> value)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    o1.Produtos = value;
                }
            }
        }

        private sealed class AnimacaoTotal
        {
            /// <summary>
            /// The label is held weakly, so the animation does not keep it alive; if it has been
            /// collected, updates are skipped.
            /// </summary>
            public WeakReference<Label> weakView;
            public DecimalParaMoedaConverter converter;
            public AlteraçãoCarrinhoPayload alteraçãoCarrinho;

            /// <summary>
            /// The interpolated double is cast back to decimal before it is formatted, so 12.5
            /// becomes 12.5m and goes through the currency converter.
            /// </summary>
            internal void InternalT(double valorAtual)
            {
                Label label;

                if (weakView.TryGetTarget(out label))
                {
                    label.Text = (string)converter.Convert((decimal)valorAtual, typeof(string), null, null);
                }
            }

            /// <summary>
            /// Neither progress nor cancelada is read, so a cancelled animation also rebinds the
            /// label. Rebinding with the same converter replaces the literal text the animation
            /// wrote, so the label tracks the view model again.
            /// </summary>
            internal void InternalC(double progress, bool cancelada)
            {
                var binding = new Binding("Carrinho.ValorOriginalVenda", BindingMode.Default, converter, null, null, null);

                Label label;

                if (weakView.TryGetTarget(out label))
                {
                    label.SetBinding(Label.TextProperty, binding);
                }
            }

            /// <summary>
            /// ValorAnterior, ValorAtual and progress go through the helper, and the resulting
            /// value is written to the label by InternalT.
            /// </summary>
            internal void InternalV(double progress)
            {
                InternalT(Xamanimation.Helpers.AnimationHelper.GetDoubleValue((double)alteraçãoCarrinho.ValorAnterior, (double)alteraçãoCarrinho.ValorAtual, progress));
            }
        }

        static object GetContexto4(RegistroVendaPageViewModel root)
        {
            return root;
        }

        static object GetCarrinho3(RegistroVendaPageViewModel root)
        {
            return root.Carrinho;
        }

        /// <summary>
        /// A broken path yields (0, false), and the flag keeps it apart from a real zero total.
        /// </summary>
        static System.ValueTuple<decimal, bool> GetValorOriginalVenda(RegistroVendaPageViewModel root)
        {
            if (root != null)
            {
                var o1 = root.Carrinho;
                if (o1 != null)
                {
                    return (o1.ValorOriginalVenda, true);
                }
            }
            return default;
        }

        static object GetContexto5(RegistroVendaPageViewModel root)
        {
            return root;
        }

        /// <summary>
        /// There is no null check, so a null root throws.
        /// </summary>
        static object GetCarrinho4(RegistroVendaPageViewModel root)
        {
            return root.Carrinho;
        }

        /// <summary>
        /// Only root needs checking on this one-level path.
        /// </summary>
        static System.ValueTuple<ICommand, bool> GetNavegarParaPrecoFinalPageCommand(RegistroVendaPageViewModel root)
        {
            if (root != null)
            {
                return (root.NavegarParaPrecoFinalPageCommand, true);
            }
            return default;
        }

        static object GetContexto6(RegistroVendaPageViewModel root)
        {
            return root;
        }
    }
}
