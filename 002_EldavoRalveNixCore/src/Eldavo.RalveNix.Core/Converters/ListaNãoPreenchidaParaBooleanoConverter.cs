/*
 * Returns true when the bound value is null, is not a non-generic ICollection, or holds no items.
 * This is the inverse of ListaPreenchidaParaBooleanoConverter. ConvertBack returns a new empty
 * object.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class ListaNãoPreenchidaParaBooleanoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var lista = value as ICollection;

            // A collection implementing only the generic ICollection<T> fails the cast and is
            // treated as empty too.
            return lista is null || lista?.Count == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new object();
        }
    }
}
