// Stand-ins for the phone's devices (no Android here): local notifications shown on the screen, the photo gallery as a
// Galeria folder in the app data folder, and the Play Store (the installed version is the latest unless a test sets the
// store's version; opening it prints the link).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Store;
using Eldavo.RalveNix.Core.Store.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.ConsoleScreen;

namespace Eldavo.RalveNix.Droid
{
    // Local notifications: shown on the screen at their time (at once when it has passed); a tap raises NotificacaoRecebida.
    public class GerenciadorNotificacoes : IGerenciadorNotificacoes
    {
        static readonly TimeSpan MaiorEspera = TimeSpan.FromDays(20); // a Timer waits at most ~49 days at a time

        public event EventHandler NotificacaoRecebida;

        // Android creates the notification channel here; the screen needs none.
        public void Initialize() { }

        public void EnviarNotificacao(string title, string message, string page, DateTime? notifyTime = null, string param = null)
        {
            var quando = notifyTime ?? DateTime.Now;
            Agendar(quando, () => Screen.Notify(title + ": " + message, () => Receber(title, message, page, param, quando)));
        }

        public void ReceberNotificacao(string title, string message, string page, string param) => Receber(title, message, page, param, DateTime.Now);

        void Receber(string title, string message, string page, string param, DateTime quando) =>
            NotificacaoRecebida?.Invoke(this, new NotificacaoEventArgs { Titulo = title, Mensagem = message, Page = page, Param = param, DataAgendamento = quando });

        // The timers waiting (held here: a timer nothing refers to may be collected before it fires).
        readonly HashSet<Timer> _agendadas = new HashSet<Timer>();

        void Agendar(DateTime quando, Action mostrar)
        {
            var espera = quando.ToUniversalTime() - DateTime.UtcNow; // as Android's alarm: a Utc time stays, any other is local
            if (espera <= TimeSpan.Zero) { mostrar(); return; }
            var timer = new Timer(t =>
            {
                lock (_agendadas) _agendadas.Remove((Timer)t);
                ((Timer)t).Dispose();
                Agendar(quando, mostrar);
            });
            lock (_agendadas) _agendadas.Add(timer);
            timer.Change(espera < MaiorEspera ? espera : MaiorEspera, Timeout.InfiniteTimeSpan);
        }
    }

    // The phone's gallery: a Galeria folder in the app data folder (the saved file is printed).
    public class GaleriaFotos : IGaleriaFotos
    {
        public Permission PermissãoNecessária => Permission.Storage;

        public async Task<bool> PersistirImagemNaGaleria(byte[] imagem, string título)
        {
            var pasta = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Galeria")).FullName;
            var nome = new string(título.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            var arquivo = Path.Combine(pasta, Path.HasExtension(nome) ? nome : nome + ".jpg");
            await File.WriteAllBytesAsync(arquivo, imagem);
            Console.WriteLine("[galeria] " + arquivo);
            return true;
        }
    }

    // The store stand-in: the installed version is the latest unless a test sets VersãoNaLoja; opening the store prints its link.
    public class StoreInfo : IStoreInfo
    {
        public static string VersãoNaLoja { get; set; }

        public string InstalledVersionNumber => AppInfo.VersionString;

        public Task<bool> IsUsingLatestVersion() => Task.FromResult(new Version(VersãoNaLoja ?? InstalledVersionNumber) <= new Version(InstalledVersionNumber));

        public Task<AppStoreInfo> GetAppInfo() => GetAppInfo(GetPackageName());

        public Task<AppStoreInfo> GetAppInfo(string appName) =>
            Task.FromResult(new AppStoreInfo { AppName = appName, StoreVersion = VersãoNaLoja ?? InstalledVersionNumber, StoreUrl = Link(appName) });

        public Task<string> GetLatestVersionNumber() => Task.FromResult(VersãoNaLoja ?? InstalledVersionNumber);

        public Task<string> GetLatestVersionNumber(string appName) => Task.FromResult(VersãoNaLoja ?? InstalledVersionNumber);

        public string GetPackageName() => (Assembly.GetEntryAssembly() ?? typeof(StoreInfo).Assembly).GetName().Name.ToLowerInvariant();

        public Task OpenAppInStore() => OpenAppInStore(GetPackageName());

        public Task OpenAppInStore(string appName)
        {
            Console.WriteLine("[loja] " + Link(appName));
            return Task.CompletedTask;
        }

        static string Link(string appName) => "https://play.google.com/store/apps/details?id=" + appName;
    }
}
