/*
 * Builds this page's visual tree from its XAML at runtime, then stores each named element in a
 * field so page code can reach the two discount entries, their sign labels, their containers and
 * the total label.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using Xamanimation.Helpers;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class ConfiguraçãoPreçoProdutoPage : global::Xamarin.Forms.ContentPage
	{
		private void __InitComponentRuntime()
		{
			// This must run first, because the lookups below can only find elements in the tree it
			// loads.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Eldavo.RalveNix.Core.Views.ConfiguraçãoPreçoProdutoPage));
			// Each name must match an x:Name in the XAML; an unmatched name leaves the field null.
			pancakeViewDescontoPorcentagem = this.FindByName<global::Xamarin.Forms.PancakeView.PancakeView>("pancakeViewDescontoPorcentagem");
			campoValorDescontoPorcentagem = this.FindByName<global::Xamarin.Forms.Entry>("campoValorDescontoPorcentagem");
			sinalPorcentagem = this.FindByName<global::Xamarin.Forms.Label>("sinalPorcentagem");
			pancakeViewDescontoReais = this.FindByName<global::Xamarin.Forms.PancakeView.PancakeView>("pancakeViewDescontoReais");
			campoValorDescontoReais = this.FindByName<global::Xamarin.Forms.Entry>("campoValorDescontoReais");
			sinalReal = this.FindByName<global::Xamarin.Forms.Label>("sinalReal");
			total = this.FindByName<global::Xamarin.Forms.Label>("total");
		}
	}
}
