using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroEstoqueSelecionadoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filtros = value as IEnumerable<FiltroEstoqueViewModel>;

            return filtros?.Any(filtro => filtro.EstáSelecionado) == true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
