using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eldavo.RalveNix.Droid;
using EldavoApi;
using Microsoft.AspNetCore.Builder;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.ConsoleScreen;

namespace Eldavo.RalveNix.Tests
{
    // Um celular com o app recém-instalado (pasta de dados nova), falando com o servidor stand-in numa porta livre.
    sealed class Aparelho : IDisposable
    {
        MainActivity _activity;

        /// <summary>
        /// The environment variables are process-wide, so an app launched afterwards sees the
        /// values of the latest Aparelho.
        /// </summary>
        public Aparelho(Action<WebApplication> prepararServidor = null, string dadosDoServidor = null)
        {
            Servidor = ServidorEldavo.Criar(new[] { "--urls", "http://127.0.0.1:0" }, dadosDoServidor);
            // Runs before StartAsync, while the server can still be configured.
            prepararServidor?.Invoke(Servidor);
            // Fora da thread principal do app: o servidor não deve depender do laço de mensagens do celular.
            Task.Run(() => Servidor.StartAsync()).Wait();
            // Read after the start: with port 0, the first URL carries the port actually bound.
            Environment.SetEnvironmentVariable("ELDAVO_SERVIDOR", Servidor.Urls.First());
            Pasta = Directory.CreateTempSubdirectory("eldavo-").FullName;
            Environment.SetEnvironmentVariable("ELDAVO_DADOS", Pasta);
            Abrir();
        }

        public WebApplication Servidor { get; }
        public Dados DadosDoServidor => (Dados)Servidor.Services.GetService(typeof(Dados));
        public string Pasta { get; }
        public Screen Tela { get; private set; }

        /// <summary>
        /// Also usable after Fechar: a new activity over the same Pasta and server, as when the app
        /// is reopened.
        /// </summary>
        public void Abrir()
        {
            _activity = new MainActivity();
            _activity.Launch();
            Tela = new Screen();
            Tela.RunUntilIdle();
        }

        public void Fechar()
        {
            _activity.Finish();
            Tela.RunUntilIdle();
        }

        // Toca no elemento e espera o app terminar o que começou; devolve a tela que ficou.
        public string Tocar(string texto)
        {
            Tela.Tap(texto);
            Tela.RunUntilIdle();
            return Tela.Render();
        }

        // Toca no elemento e devolve o que o app imprimiu fora da tela ([navegador], [compartilhar]…).
        public string Impresso(string texto) => Impresso(() => Tocar(texto));

        // O que o app imprimiu fora da tela enquanto a ação corria.
        public static string Impresso(Action ação)
        {
            var saída = new StringWriter();
            var console = Console.Out;
            Console.SetOut(saída);
            // Console.Out is restored even if the action throws. Anything another thread writes in
            // that time is captured too.
            try { ação(); }
            finally { Console.SetOut(console); }
            return saída.ToString();
        }

        // O trabalho em segundo plano (sincronização, fotos) não prende a thread principal: espera a tela mostrar o texto.
        public string Esperar(string texto)
        {
            // Returns the last screen even if the text never shows, so the caller must assert on
            // it. It waits up to Tela.Timeout, in one-second idle runs.
            var fim = DateTime.UtcNow + Tela.Timeout;
            string tela;
            while (!(tela = Tela.Render()).Contains(texto) && DateTime.UtcNow < fim)
                Tela.RunUntilIdle(TimeSpan.FromSeconds(1));
            return tela;
        }

        // Entra com a consultora do servidor e espera a primeira sincronização terminar (o tutorial aparece).
        public string Entrar()
        {
            Tocar("Entrar");
            return Esperar("[PULAR]");
        }

        /// <summary>
        /// Opens a new connection on each call; the caller disposes it.
        /// </summary>
        public SQLiteConnection Banco() => new SQLiteConnection(Path.Combine(Pasta, "EldavoDb.db"));

        public string Guardado(string chave) => SecureStorage.GetAsync(chave).Result;

        public void Dispose()
        {
            // Closes the app before stopping the server, which gets two seconds to stop.
            Fechar();
            Task.Run(() => Servidor.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(2)).Token)).Wait();
        }
    }
}
