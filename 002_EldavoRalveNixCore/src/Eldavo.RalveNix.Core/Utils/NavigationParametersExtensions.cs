/*
 * Reads a typed navigation parameter and returns default(T) when the key is absent, the value is
 * null, or the value is not a T.
 */
using Prism.Navigation;

namespace Eldavo.RalveNix.Core.Utils
{
    public static class NavigationParametersExtensions
    {
        public static T GetValueOrDefault<T>(this INavigationParameters parameters, string key)
        {
            if (!parameters.ContainsKey(key))
                return default;

            var value = parameters[key];

            if (value != null && value is T)
                return (T)value;

            return default;
        }
    }
}
