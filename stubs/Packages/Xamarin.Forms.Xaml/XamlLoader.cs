// Stand-in for Xamarin.Forms.Xaml (not served here): the run-time XAML loader. LoadFromXaml finds the embedded .xaml
// whose x:Class is the calling type and builds its tree by reflection into the given root object.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            string file = callingType.Name + ".xaml";
            var xaml = XamlLoader.XamlFileProvider?.Invoke(callingType);
            if (xaml == null && !XamlLoader.TryGetEmbedded(callingType, out file, out xaml))
                throw new XamlParseException($"No embedded XAML found for {callingType.FullName}");
            XamlBuilder.LoadRoot(view, xaml, file);
            return view;
        }
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    public static class XamlLoader
    {
        public static Func<Type, string> XamlFileProvider { get; internal set; }

        static readonly ConcurrentDictionary<Assembly, Dictionary<string, KeyValuePair<string, string>>> s_byAssembly =
            new ConcurrentDictionary<Assembly, Dictionary<string, KeyValuePair<string, string>>>();
        static readonly Regex s_class = new Regex(@"\bx:Class\s*=\s*""([^""]+)""");

        // x:Class -> (resource name, XAML text), read once per assembly.
        internal static bool TryGetEmbedded(Type type, out string resource, out string xaml)
        {
            var map = s_byAssembly.GetOrAdd(type.Assembly, asm =>
            {
                var d = new Dictionary<string, KeyValuePair<string, string>>();
                foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    using (var reader = new StreamReader(asm.GetManifestResourceStream(name)))
                    {
                        var text = reader.ReadToEnd();
                        var m = s_class.Match(text);
                        if (m.Success && !d.ContainsKey(m.Groups[1].Value)) d[m.Groups[1].Value] = new KeyValuePair<string, string>(name, text);
                    }
                }
                return d;
            });
            var found = map.TryGetValue(type.FullName, out var entry);
            resource = entry.Key;
            xaml = entry.Value;
            return found;
        }
    }
}
