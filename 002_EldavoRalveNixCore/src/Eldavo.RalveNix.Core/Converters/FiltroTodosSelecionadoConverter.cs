using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

using Eldavo.RalveNix.Core.Controles.Accordion;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroTodosSelecionadoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filtros = value as IEnumerable<ItemAccordionControle>;

            return filtros?.Any(filtro => filtro.ExistemFiltrosSelecionados) == true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
