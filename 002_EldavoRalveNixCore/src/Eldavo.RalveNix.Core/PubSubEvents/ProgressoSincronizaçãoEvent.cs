/*
 * Prism event reporting sync state: total and synced item counts, flags for running, paused
 * download and finished, plus error and status messages. Each field is set on its own, with no
 * checks that they agree.
 */
using Prism.Events;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class ProgressoSincronizaçãoEvent : PubSubEvent<ProgressoSincronizaçãoPayload>
    {
    }

    public class ProgressoSincronizaçãoPayload
    {
        public int TotalItems { get; set; }
        public int ItensSincronizados { get; set; }
        public bool EstáSincronizando { get; set; }
        public string MensagemErro { get; set; }
        public bool DownloadPausado { get; set; }
        public string MensagemSicronizacao { get; set; }
        public bool SincronnizacaoFinalizada { get; set; }
    }
}
