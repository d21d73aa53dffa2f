// Stand-in for Xamarin.Auth (not served here): OAuth2Authenticator and its presenter. The app signs in through
// Xamarin.Essentials' WebAuthenticator; of this package it only keeps the refresh-token request (a form POST to
// AccessTokenUrl) and the account object.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthException : Exception
    {
        public AuthException(string message) : base(message) { }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        protected void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        internal virtual Uri StartUrl => null;
    }

    public abstract class WebAuthenticator : Authenticator { }
    public class WebRedirectAuthenticator : WebAuthenticator { }

    public class OAuth2Authenticator : WebRedirectAuthenticator
    {
        readonly string scope;
        readonly Uri authorizeUrl, redirectUrl;

        /// <summary>
        /// This stub ignores getUsernameAsync and isUsingNativeUI, while Xamarin.Auth keeps the
        /// first to name the account and the second to choose a native browser over an embedded web
        /// view.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
        }

        public string ClientId { get; }
        public Uri AccessTokenUrl { get; set; }

        internal override Uri StartUrl => new Uri(authorizeUrl + "?client_id=" + Uri.EscapeDataString(ClientId) + "&response_type=code&scope="
            + Uri.EscapeDataString(scope ?? "") + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl.OriginalString));

        public async Task<IDictionary<string, string>> RequestAccessTokenAsync(IDictionary<string, string> queryValues)
        {
            using var http = new HttpClient();
            using var response = await http.PostAsync(AccessTokenUrl, new FormUrlEncodedContent(queryValues));
            var body = await response.Content.ReadAsStringAsync();
            var values = new Dictionary<string, string>();
            try
            {
                foreach (var p in JsonDocument.Parse(body).RootElement.EnumerateObject())
                    values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            }
            catch (JsonException)
            {
                throw new AuthException("token response is not JSON: " + body);
            }
            if (values.TryGetValue("error", out var error))
                throw new AuthException(error);
            if (!values.ContainsKey("access_token"))
                throw new AuthException("no access_token in the token response");
            return values;
        }

        /// <summary>
        /// The account's username is always empty in this stub, while Xamarin.Auth asks
        /// getUsernameAsync for it when one was given.
        /// </summary>
        protected virtual void OnRetrievedAccountProperties(IDictionary<string, string> accountProperties) =>
            OnSucceeded(new Account("", accountProperties));
    }
}

namespace Xamarin.Auth.Presenters
{
    // Shows the sign-in page in the "browser" (a console line); completion comes from the authenticator.
    public class OAuthLoginPresenter
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public void Login(Authenticator authenticator)
        {
            authenticator.Completed += (s, e) => Completed?.Invoke(s, e);
            Console.WriteLine("[navegador] " + authenticator.StartUrl);
        }
    }
}
