/*
 * Base for filter-list converters. The subclass supplies the test for one filter, and Convert
 * returns true when the bound value is an IEnumerable of that filter type with at least one match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    // Verdadeiro quando algum filtro da lista está selecionado; cada tipo de filtro diz como sabê-lo.
    public abstract class FiltroSelecionadoConverter<TFiltro> : IValueConverter
    {
        private readonly Func<TFiltro, bool> _estáSelecionado;

        protected FiltroSelecionadoConverter(Func<TFiltro, bool> estáSelecionado)
        {
            _estáSelecionado = estáSelecionado;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filtros = value as IEnumerable<TFiltro>;

            // A value of any other type casts to null, so it yields false, as an empty list does.
            // ConvertBack returns null and offers no reverse conversion.
            return filtros?.Any(_estáSelecionado) == true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
