/*
 * Wraps the Xamarin.Auth OAuth2 authenticator so that its event-driven login can be awaited. The
 * authorize and token endpoints are both built from the login base URL in the config file. Login
 * stores this instance in AutenticadorEstado.Authenticator, starts the presenter and waits on a
 * TaskCompletionSource that the Completed handler resolves. PedirRefreshToken posts the given
 * parameters to the token endpoint and wraps the returned properties in an Account.
 */
using Eldavo.RalveNix.Core.Models.Config;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Seguranca
{
    public class EldavoOAuth2Authenticator : OAuth2Authenticator, IEldavoOAuth2Authenticator
    {
        /// <summary>
        /// A new source is created on each Login call and resolved only by
        /// AuthenticatorOnCompleted.
        /// </summary>
        private TaskCompletionSource<Account> _tcs;
        public string BaseUrl = "";

        public EldavoOAuth2Authenticator(IConfigFile configFile)
            : base(
                "YOUR_CLIENT_ID",
                "api1 openid email custom.profile offline_access",
                new Uri("" + configFile.ConfigRoot.Api.Login + "/connect/authorize"),
                new Uri("romm://ralvenix.example/"),
                null,
                true)
        {
            BaseUrl = configFile.ConfigRoot.Api.Login;
            // The token endpoint is set here because it shares the same login base URL as the
            // authorize URI passed to the base constructor.
            AccessTokenUrl = new Uri(BaseUrl + "/connect/token");
        }

        public async Task<Account> Login()
        {
            this._tcs = new TaskCompletionSource<Account>();

            AutenticadorEstado.Authenticator = this;
            var presenter = new OAuthLoginPresenter();
            presenter.Completed += this.AuthenticatorOnCompleted;
            presenter.Login(this);
            // Control stays here until the presenter raises Completed. The handler is then
            // detached.
            var account = await this._tcs.Task;
            presenter.Completed -= this.AuthenticatorOnCompleted;
            return account;
        }

        public async Task<Account> PedirRefreshToken(IDictionary<string, string> queryValues)
        {
            var accountProperties = await base.RequestAccessTokenAsync(queryValues);

            OnRetrievedAccountProperties(accountProperties);

            // The account has an empty user name and carries only the properties from the token
            // response.
            return new Account("", accountProperties);
        }

        private void AuthenticatorOnCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            // A failed or cancelled login yields null instead of an exception. TrySetResult
            // ignores any later completion of the same source.
            this._tcs.TrySetResult(e.IsAuthenticated ? e.Account : null);
        }

        string IEldavoOAuth2Authenticator.ClientId { get => ClientId;  }
    }
}
