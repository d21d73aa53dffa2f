/*
 * Keeps the signed-in user's state in secure storage: the access token under "AccessToken" and the
 * raw userinfo JSON under "UserInfo". Each getter reads and deserializes the stored entry again on
 * every call. TentarLogin runs the web authenticator only when no unexpired token is stored. It
 * then fetches userinfo from the login server's /connect/userinfo with the new token, and persists
 * that token only after the userinfo has been saved. ObterEstáLogado is the expiry check behind
 * TentarLogin and UsuárioPossuiAccessTokenVálido. Logout clears the stored keys, the Quartz
 * scheduler and several preferences.
 */
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.Models.OAuth2;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Prism.Events;
using System;
using Quartz;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.IdentityModel.JsonWebTokens;

namespace Eldavo.RalveNix.Core.Seguranca
{
    public class UserSession : IUserSession
    {
        readonly IEldavoWebAuthenticator _eldavoWebAuthenticator;
        readonly ISecureStorage _secureStorage;
        readonly IPreferences _preferences;
        readonly IHttpClientFactory _httpClientFactory;
        readonly IConfigFile _configFile;
        readonly IConnectivity _connectivity;
        readonly IScheduler _scheduler;
        readonly IEventAggregator _eventAggregator;

        public UserSession(ISecureStorage secureStorage, IPreferences preferences, IConnectivity connectivity,  IHttpClientFactory httpClientFactory, IEldavoWebAuthenticator rommaneelWebAuthenticator)
        {
            _secureStorage = secureStorage;
            _preferences = preferences;
            _connectivity = connectivity;
            // This constructor resolves the config from the DependencyService global instance and
            // leaves _scheduler and _eventAggregator null.
            _configFile = DependencyService.Get<IConfigFile>(DependencyFetchTarget.GlobalInstance);
            _httpClientFactory = httpClientFactory;
            _eldavoWebAuthenticator = rommaneelWebAuthenticator;
        }

        public UserSession(ISecureStorage secureStorage, IPreferences preferences, IConnectivity connectivity, IHttpClientFactory httpClientFactory, IEldavoWebAuthenticator rommaneelWebAuthenticator, IConfigFile config, IScheduler scheduler, IEventAggregator eventAggregator)
        {
            _secureStorage = secureStorage;
            _preferences = preferences;
            _connectivity = connectivity;
            _configFile = config;
            _httpClientFactory = httpClientFactory;
            _eldavoWebAuthenticator = rommaneelWebAuthenticator;
            _scheduler = scheduler;
            _eventAggregator = eventAggregator;
        }

        #region ASPNET

        /// <summary>
        /// Runs the validity check first, which may start an interactive login through TentarLogin.
        /// It then returns whatever token is stored, which is null if that attempt stored none.
        /// </summary>
        public async Task<string> ObterAccessToken()
        {
            bool apostest = await UsuárioPossuiAccessTokenVálido();
            var accessToken = await _secureStorage.GetAsync("AccessToken");            
            return accessToken;
        }

        /// <summary>
        /// Reads the stored token with no expiry check and no login attempt.
        /// </summary>
        public async Task<string> ObterAccessTokenApenas()
        {            
            var accessToken = await _secureStorage.GetAsync("AccessToken");
            return accessToken;
        }

        public async Task<string> ObterIdToken()
        {
            var idToken = await _secureStorage.GetAsync("IdTokenChave");            
            return idToken;
        }

        public async Task<string> ObterRefreshToken()
        {
            var refreshToken = await _secureStorage.GetAsync("RefreshToken");            
            return refreshToken;
        }

        public async Task<string> ObterNome()
        {            
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            // This getter, like each one below it, returns null when no userinfo is stored or the
            // stored entry is blank.
            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var userInfo = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString);
            return userInfo?.Name;
        }

        public async Task<string> ObterApelido()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var apelido = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.ObterApelido();

            // The nickname is upper-cased, and a null nickname stays null.
            return apelido?.ToUpper();
        }

        public async Task<string> ObterFotoPerfil()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var picture = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.Picture;

            return picture;
        }

        public async Task<string> ObterEmail()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var email = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.Email;

            return email;
        }

        public async Task<string> ObterIdUsuario()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var idUsuário = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.IdUsuario;

            return idUsuário;
        }

        public async Task<string> ObterSub()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var sub = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.Sub;

            return sub;
        }

        public async Task<string> ObterUserName()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            // Reads the lowercase `name` member of UserInfoResponse, which is a different member
            // from the `Name` that ObterNome returns.
            var userName = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.name;

            return userName;
        }

        public async Task<bool> ObterEstáLogado()
        {
            var accessToken = await _secureStorage.GetAsync("AccessToken");

            if (string.IsNullOrWhiteSpace(accessToken))
                return false;

            // The token is parsed only to read its exp claim as UTC ValidTo. A stored string that
            // is not a JWT throws here.
            return DateTime.UtcNow <= new JsonWebToken(accessToken).ValidTo;
        }

        public async Task<string> ObterCódigoDoCliente()
        {
            var userInfoAsString = await _secureStorage.GetAsync("UserInfo");

            if (string.IsNullOrWhiteSpace(userInfoAsString))
                return null;

            var codigoCliente = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString)?.CodigoCliente;            
            return codigoCliente;
        }

        public async Task TentarLogin()
        {
            try
            {
                // This flag is reset on every attempt, before any of the early exits.
                _preferences.Set("ConsultaPermissãoPedidoReserva", false);
                var estaLogado = await ObterEstáLogado();
                if (estaLogado)
                    return;
                

                // The early exits come in order: a token that is still valid, then no internet
                // access, then another login started less than 20 seconds ago.
                if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                if (LoginEmAndamento())
                    return;

                await _eldavoWebAuthenticator.LoginAsync();

                // An empty AuthToken after LoginAsync means no token came back, so the stored keys
                // are left untouched.
                if (string.IsNullOrEmpty(_eldavoWebAuthenticator.AuthToken))
                    return;

                Console.WriteLine("Limpando as chaves");
                // The old token and userinfo are removed before the new userinfo is fetched, so a
                // failed fetch cannot leave stale data behind.
                LimparChaves();                
                var sucesso = await ObterInformaçõesUsuário(_eldavoWebAuthenticator.AuthToken);

                if (sucesso)
                {
                    // The token is stored only after the userinfo has been saved, so a stored
                    // token always comes with userinfo from the same login.
                    await PersistirAccount(_eldavoWebAuthenticator.AuthToken);
                    return;
                }

                LimparChaves();
            }
            catch (Exception)
            {
                // Any exception, including one rethrown by ObterInformaçõesUsuário, clears both
                // keys and is swallowed. Callers find out about the failure only through
                // ObterEstáLogado.
                LimparChaves();
            }
        }

        public bool LoginEmAndamento()
        {
            // The "LoginEmAndamento" preference holds a date-time string. Nothing in this class
            // writes a timestamp to it, and Logout resets it to empty.
            var dataeHoraLogin = _preferences.Get("LoginEmAndamento", "");

            Console.WriteLine("Login em andamento {0}", dataeHoraLogin);

            if (string.IsNullOrWhiteSpace(dataeHoraLogin))
                return false;

            // Worked example: a stored value of 10:00:05 read at 10:00:20 gives 15 seconds, which
            // is under 20, so the result is true. Read at 10:00:30 it gives 25 seconds, so the
            // result is false. A value that cannot be parsed as a date throws.
            var diferencaTempo = ((TimeSpan)(DateTime.Now.Subtract(DateTime.Parse(dataeHoraLogin)))).TotalSeconds;

            if (diferencaTempo < 20)
                return true;

            return false;
        }



        #endregion

        /// <summary>
        /// Quartz's Clear removes all jobs and triggers from the scheduler. Resetting
        /// "LoginEmAndamento" to empty makes the next LoginEmAndamento call return false at once.
        /// </summary>
        public async void Logout()
        {            
            LimparChaves();
            await _scheduler.Clear();
            _preferences.Set("LoginEmAndamento", "");
            _preferences.Set("VisualizarPopupVenda", null);
            _preferences.Set("VisualizarPopupMensagens", null);
            _preferences.Remove("PrimeiraExecuçao");
            _preferences.Remove("Cultura");
        }

        /// <summary>
        /// The token is checked, login is attempted only if the token is invalid, and then the
        /// token is checked again. The result is true only if a valid token exists at the end.
        /// </summary>
        public async Task<bool> UsuárioPossuiAccessTokenVálido()
        {            
            var authenticated = await ObterEstáLogado();

            if (authenticated)
                return true;
            else
            {
                await TentarLogin();

                var sucesso = await ObterEstáLogado();
                if (sucesso)
                    return true;
            }

          return false;
        }

        public async Task<bool> PossuiDadosNecessáriosParaEvitarLogin()
        {
            var accesstoken = await ObterAccessTokenApenas();
            // Only the presence of a token is tested, not its expiry. An empty string still counts
            // as present.
            return accesstoken != null;
        }

        /// <summary>
        /// Sends a refresh_token grant using the authenticator's client id. It sets the
        /// RefreshTokenEstáExpirado preference when no refresh token is stored, when the call
        /// returns null, or when it throws AuthException. Any other exception propagates to the
        /// caller.
        /// </summary>
        private async Task<bool> ObterTokenPorRefresh(IEldavoOAuth2Authenticator authenticator)
        {
            var refreshToken = await ObterRefreshToken();

            if (!string.IsNullOrWhiteSpace(refreshToken))
            {
                var refreshTokenParams = new Dictionary<string, string>
                {
                    { "refresh_token", refreshToken },
                    { "client_id",  authenticator.ClientId},
                    { "grant_type", "refresh_token" }
                };

                try
                {
                    var account = await authenticator.PedirRefreshToken(refreshTokenParams);

                    if (account == null)
                    {
                        _preferences.Set("RefreshTokenEstáExpirado", true);
                        return false;
                    }
                    else
                    {
                        // When an account comes back, the stored access token and userinfo are
                        // removed.
                        LimparChaves();
                    }
                }
                catch (AuthException)
                {
                    _preferences.Set("RefreshTokenEstáExpirado", true);
                    return false;
                }
            }
            else
            {
                _preferences.Set("RefreshTokenEstáExpirado", true);
            }

            return false;
        }

        /// <summary>
        /// Success means the response body deserializes to a non-null UserInfoResponse. That raw
        /// JSON is saved as-is and is what every getter later reads. Exceptions are rethrown, so
        /// TentarLogin's catch clears the keys.
        /// </summary>
        private async Task<bool> ObterInformaçõesUsuário(string acesstoken)
        {

            Console.WriteLine("Dados usuário");
            try
            {
                var httpClient = _httpClientFactory.CriarHttpClient();
                // The freshly obtained token is sent as a Bearer credential, because nothing has
                // been persisted yet.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", acesstoken);

                var urlIntrospect = _configFile.ConfigRoot.Api.Login + "/connect/userinfo";
                var response = await httpClient.GetAsync(urlIntrospect);

                var userInfoAsString = await response.Content.ReadAsStringAsync();
                var userInfo = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoAsString);

                if (userInfo != null)
                {
                    Console.WriteLine("Dados usuário : " + userInfoAsString);
                    await _secureStorage.SetAsync("UserInfo", userInfoAsString);
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return false;
        }

        /// <summary>
        /// Only these two keys are removed. IdTokenChave and RefreshToken stay in storage.
        /// </summary>
        private void LimparChaves()
        {
            _secureStorage.Remove("AccessToken");
            _secureStorage.Remove("UserInfo");
        }

        private async Task PersistirAccount(string acessToken)
        {
            await _secureStorage.SetAsync("AccessToken", acessToken);
        }

        private async Task TentarPersistirPropertyDeAccount(Account account, string chavePersistencia, string nomeProperty)
        {
            // Nothing is written when Properties is null or lacks the named property.
            if (account.Properties != null && account.Properties.ContainsKey(nomeProperty))
                await _secureStorage.SetAsync(chavePersistencia, account.Properties[nomeProperty]);
        }        
    }
}
