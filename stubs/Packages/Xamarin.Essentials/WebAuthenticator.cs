// Stand-in for Xamarin.Essentials (not served here): WebAuthenticator, the sign-in through the browser. Here the
// "browser" is an HTTP client: GET the sign-in URL, follow the redirects one by one until one goes to the callback
// URL, and return the parameters of that callback (query and fragment).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorOptions
    {
        public Uri Url { get; set; }
        public Uri CallbackUrl { get; set; }
        /// <summary>
        /// Nothing here reads this flag; the real library uses it only on iOS.
        /// </summary>
        public bool PrefersEphemeralWebBrowserSession { get; set; }
    }

    /// <summary>
    /// The real class is built from a Uri and also has RefreshToken, ExpiresIn and Timestamp. Here
    /// only the access and id tokens have getters, and other keys are reached through Properties.
    /// </summary>
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(string callback)
        {
            var start = callback.IndexOfAny(new[] { '?', '#' });
            if (start >= 0)
                foreach (var pair in callback.Substring(start + 1).Split('&', '#', '?'))
                {
                    if (pair.Length == 0)
                        continue;
                    var kv = pair.Split('=', 2);
                    Properties[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
                }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public string AccessToken => Properties.TryGetValue("access_token", out var v) ? v : null;
        public string IdToken => Properties.TryGetValue("id_token", out var v) ? v : null;
    }

    public static class WebAuthenticator
    {
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl) =>
            AuthenticateAsync(new WebAuthenticatorOptions { Url = url, CallbackUrl = callbackUrl });

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options)
        {
            Console.WriteLine("[navegador] " + options.Url.AbsoluteUri);
            var callback = options.CallbackUrl.OriginalString;
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            var url = options.Url;
            for (var hop = 0; hop < 20; hop++)
            {
                using var response = await http.GetAsync(url);
                var location = response.Headers.Location;
                if (location == null)
                    throw new OperationCanceledException($"sign-in stopped at {url} ({(int)response.StatusCode}) without going back to {callback}");
                if (location.OriginalString.StartsWith(callback, StringComparison.OrdinalIgnoreCase))
                    return new WebAuthenticatorResult(location.OriginalString);
                url = location.IsAbsoluteUri ? location : new Uri(url, location);
            }
            throw new OperationCanceledException("sign-in: too many redirects");
        }
    }

    public static class AppleSignInAuthenticator
    {
        public class Options
        {
            public bool IncludeFullNameScope { get; set; }
            public bool IncludeEmailScope { get; set; }
        }

        // Sign in with Apple exists only on iOS 13+; this device is Android.
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Options options) =>
            throw new PlatformNotSupportedException("Sign in with Apple is only on iOS");
    }
}
