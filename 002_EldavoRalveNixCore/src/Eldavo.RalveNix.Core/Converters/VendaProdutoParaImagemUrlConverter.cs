/*
 * Turns a sale line into the address of its product image by passing the line's campaign code,
 * catalogue, product code and colour code to an injected IGeradorDeImagensDoProduto. A value that
 * is not a VendaProduto gives an empty string instead of calling the generator. The generator
 * comes in through the constructor, so the converter has to be created with one.
 */
using System;
using System.Globalization;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class VendaProdutoParaImagemUrlConverter : IValueConverter
    {
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProduto;

        public VendaProdutoParaImagemUrlConverter(IGeradorDeImagensDoProduto geradorDeImagensDoProduto)
        {
            _geradorDeImagensDoProduto = geradorDeImagensDoProduto;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            VendaProduto vendaProduto = value as VendaProduto;
            if (vendaProduto == null)
            {
                return "";
            }
            // The last two arguments are fixed, "1" and false, for every call made by this
            // converter.
            return _geradorDeImagensDoProduto.ObterEndereçoDaImagem(vendaProduto.CódigoCampanha, vendaProduto.Catálogo, vendaProduto.CódigoProduto, vendaProduto.CódigoCor, "1", false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
