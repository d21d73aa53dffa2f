// Stand-in for Xamarin.Forms (not served here): [XmlnsDefinition], which maps a XAML namespace URI to a CLR namespace,
// and the mappings of the Forms and XAML-language namespaces.
using System;

[assembly: Xamarin.Forms.XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms")]
[assembly: Xamarin.Forms.XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms.Xaml")]
[assembly: Xamarin.Forms.XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml", "Xamarin.Forms.Xaml")]

namespace Xamarin.Forms
{
    /// <summary>
    /// No AssemblyName property, unlike Xamarin.Forms' XmlnsDefinitionAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace)
        {
            XmlNamespace = xmlNamespace;
            ClrNamespace = clrNamespace;
        }
        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
    }
}
