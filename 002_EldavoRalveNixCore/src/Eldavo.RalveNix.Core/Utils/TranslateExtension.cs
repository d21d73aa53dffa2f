/*
 * XAML markup extension that looks up Text as a key in the AppResources resources for pt-BR. It
 * returns an empty string when Text or the lookup result is null. StringCase "UPPER" or "LOWER",
 * in any letter case, changes the result's case; any other value leaves it unchanged. The
 * ResourceManager is created lazily once and shared by all instances.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Utils
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(
            () => new ResourceManager("Eldavo.RalveNix.Core.Resources.AppResources", typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public string StringCase { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            string translation = resmgr.Value.GetString(Text, new CultureInfo("pt-BR"));

            if (translation == null)
                translation = "";

            if (!string.IsNullOrEmpty(StringCase))
            {
                if (StringCase.ToUpper().Equals("UPPER"))
                {
                    translation = translation.ToUpper();
                }
                else if (StringCase.ToUpper().Equals("LOWER"))
                {
                    translation = translation.ToLower();
                }
            }

            return translation;
        }
    }
}
