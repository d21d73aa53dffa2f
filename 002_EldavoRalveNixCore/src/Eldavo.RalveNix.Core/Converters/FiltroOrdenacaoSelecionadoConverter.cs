/*
 * Returns true when a FiltroOrdenacaoViewModel with any key other than DataEntradaLinha is bound.
 * It returns false for that key, for null and for other types.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroOrdenacaoSelecionadoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filtroOrdenacao = value as FiltroOrdenacaoViewModel;

            // Comparing with default is a null check, since the as cast yields null for any other
            // type.
            if (filtroOrdenacao == default || filtroOrdenacao.Chave == TipoOrdenaçãoEnum.DataEntradaLinha)
                return false;

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
