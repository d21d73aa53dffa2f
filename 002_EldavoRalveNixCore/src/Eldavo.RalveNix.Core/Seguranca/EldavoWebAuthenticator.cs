/*
 * Runs an interactive web sign-in through Xamarin.Essentials and keeps the resulting token in
 * memory. LoginAsync writes a login-in-progress marker to preferences, clears the token and hands
 * off to OnAuthenticate. OnAuthenticate opens the browser flow against the configured login URL,
 * or the native Apple flow for the Apple scheme on iOS 13 or later. On success AuthToken holds the
 * access token, or the id token when no access token came back. On cancel or any error the token
 * is left empty and the marker is moved one minute into the past.
 */
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.Models.OAuth2;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Seguranca
{
    public class EldavoWebAuthenticator : IEldavoWebAuthenticator
    {
        private readonly IConfigFile _configFile;
        private readonly ISecureStorage _secureStorage;
        private readonly IPreferences _preferences;
        private readonly IHttpClientFactory _httpClientFactory;
        public string BaseUrl = "";

        private string accessToken = string.Empty;
        
        /// <summary>
        /// This overload pulls the config from the Xamarin.Forms DependencyService global instance,
        /// while the second takes it as a parameter. Both copy the login URL into BaseUrl at
        /// construction, so later config changes are not seen.
        /// </summary>
        public EldavoWebAuthenticator(IPreferences preferences)
        {
            _configFile = DependencyService.Get<IConfigFile>(DependencyFetchTarget.GlobalInstance);
            BaseUrl = _configFile.ConfigRoot.Api.LoginAuth;
            _preferences = preferences;
        }

        public EldavoWebAuthenticator(IPreferences preferences,IConfigFile configFile)
        {
            _configFile = configFile;
            BaseUrl = _configFile.ConfigRoot.Api.LoginAuth;
            _preferences = preferences;
        }

        public async Task LoginAsync()
        {
            System.Console.WriteLine("Call login");
            
            // The marker holds the local time as text; both failure paths overwrite it with a time
            // one minute earlier.
            _preferences.Set("LoginEmAndamento", System.DateTime.Now.ToString());
            accessToken = string.Empty;
            await OnAuthenticate("OpenIdConnect");
        }


        public string AuthToken
        {
            get
            {
                return accessToken;
            }
            set
            {
                accessToken = value;
            }
        }

        async Task OnAuthenticate(string scheme)
        {
            try
            {
                WebAuthenticatorResult r = null;

                System.Console.WriteLine("Autenticado com sucesso");
                // Only the literal scheme "Apple" on iOS 13 or later takes the native path.
                // LoginAsync always passes "OpenIdConnect", so its logins use the browser flow.
                if (scheme.Equals("Apple") && DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 13)
                {
                    // Use Native Apple Sign In API's
                    var options = new AppleSignInAuthenticator.Options
                    {
                        IncludeEmailScope = true,
                        IncludeFullNameScope = true,
                    };
                    r = await AppleSignInAuthenticator.AuthenticateAsync(options);
                }
                else
                {

                    // An ephemeral session keeps the browser from sharing cookies with other
                    // sessions, so an earlier sign-in is not silently reused.
                    r = await WebAuthenticator.AuthenticateAsync(
                              new WebAuthenticatorOptions()
                              {
                                  Url = new Uri(BaseUrl),
                                  CallbackUrl = new Uri("romm://"),
                                  PrefersEphemeralWebBrowserSession = true
                              });
                }

                System.Console.WriteLine($"REsultado {(string.IsNullOrEmpty(r?.AccessToken ?? r?.IdToken) ? "vazio" : "recebido")}");

                AuthToken = string.Empty;
                // The access token takes precedence over the id token. With a null result both are
                // null and the interpolation yields an empty string.
                AuthToken = $"{r?.AccessToken ?? r?.IdToken}";
            }
            catch (OperationCanceledException)
            {
                // A user cancel is handled the same way as any other failure; only the console
                // message differs.
                _preferences.Set("LoginEmAndamento", DateTime.Now.AddMinutes(-1).ToString());
                System.Console.WriteLine("Login canceled.");
                AuthToken = string.Empty;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed: " + ex.Message);
                _preferences.Set("LoginEmAndamento", DateTime.Now.AddMinutes(-1).ToString());
                AuthToken = string.Empty;
            }
        }
    }
}
