// Stand-in for the Eldavo server (not available here): the sign-in. LoginAuth signs in the consultant of dados.json
// and sends the browser back to the app's callback with a signed JWT; {Login}/connect/userinfo gives her claims.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace EldavoApi
{
    public class EmissorDeTokens
    {
        readonly Dados _dados;
        readonly SymmetricSecurityKey _chave = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
        readonly JsonWebTokenHandler _handler = new JsonWebTokenHandler();

        public EmissorDeTokens(Dados dados, string validadeMinutos)
        {
            _dados = dados;
            Validade = TimeSpan.FromMinutes(int.TryParse(validadeMinutos, out var m) ? m : 480);
        }

        public TimeSpan Validade { get; set; }

        public string Emitir(HttpRequest r)
        {
            var claims = new Dictionary<string, object>();
            foreach (var (nome, valor) in _dados.Consultora)
                claims[nome] = nome == "Picture" ? ServidorEldavo.Absoluto(r, (string)valor) : valor?.GetValueKind() switch
                {
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Number => valor.GetValue<long>(),
                    _ => valor.ToString(),
                };
            var agora = DateTime.UtcNow;
            return _handler.CreateToken(new SecurityTokenDescriptor
            {
                Claims = claims,
                Issuer = ServidorEldavo.UrlBase(r),
                IssuedAt = agora,
                NotBefore = agora,
                Expires = agora + Validade,
                SigningCredentials = new SigningCredentials(_chave, SecurityAlgorithms.HmacSha256),
            });
        }

        // The bearer token of the request, if this server signed it and it has not expired.
        public async Task<JsonWebToken> ValidarToken(HttpRequest r)
        {
            var cabecalho = r.Headers.Authorization.ToString();
            if (!cabecalho.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            var resultado = await _handler.ValidateTokenAsync(cabecalho.Substring(7).Trim(), new TokenValidationParameters
            {
                IssuerSigningKey = _chave,
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero,
            });
            return resultado.IsValid ? (JsonWebToken)resultado.SecurityToken : null;
        }

        public async Task<string> Validar(HttpRequest r) => (await ValidarToken(r))?.Subject;
    }

    public static class Login
    {
        const string CallbackPadrao = "romm://ralvenix.example/";

        public static void Mapear(WebApplication app, EmissorDeTokens emissor)
        {
            // ApiConfig.LoginAuth: the page the app's WebAuthenticator opens (callback romm://).
            app.MapGet("/login", (HttpRequest r, string redirect_uri) =>
            {
                var token = emissor.Emitir(r);
                var destino = string.IsNullOrEmpty(redirect_uri) ? CallbackPadrao : redirect_uri;
                return Results.Redirect($"{destino}#access_token={token}&token_type=Bearer&expires_in={(int)emissor.Validade.TotalSeconds}");
            });

            // {LoginAuth}/logout/{url-encoded return address}
            app.MapGet("/login/logout/{**retorno}", (string retorno) => Results.Redirect(Uri.UnescapeDataString(retorno ?? "")));

            // ApiConfig.Login + "/connect/userinfo": the claims of the signed-in consultant.
            app.MapGet("/connect/userinfo", async (HttpRequest r) =>
            {
                var token = await emissor.ValidarToken(r);
                if (token == null)
                    return Results.Unauthorized();
                var claims = JsonNode.Parse(Base64UrlEncoder.Decode(token.EncodedPayload)).AsObject();
                foreach (var tecnico in new[] { "exp", "iat", "nbf", "iss", "aud" })
                    claims.Remove(tecnico);
                return ServidorEldavo.Json(claims);
            });
        }
    }
}
