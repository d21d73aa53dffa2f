using System;
using System.IO;
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Config;

namespace Eldavo.RalveNix.Droid
{
    // config.json beside the program (an asset of the app on a phone). ELDAVO_SERVIDOR, when set, replaces the
    // server's base address in every value (tests run the server stand-in on a free port).
    public class ConfigFile : IConfigFile
    {
        const string Servidor = "http://127.0.0.1:5080";

        public ConfigFile()
        {
            var texto = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json"));
            var servidor = Environment.GetEnvironmentVariable("ELDAVO_SERVIDOR");
            if (!string.IsNullOrEmpty(servidor))
                texto = texto.Replace(Servidor, servidor.TrimEnd('/'));
            ConfigRoot = JsonConvert.DeserializeObject<ConfigRoot>(texto);
        }

        public ConfigRoot ConfigRoot { get; set; }
    }
}
