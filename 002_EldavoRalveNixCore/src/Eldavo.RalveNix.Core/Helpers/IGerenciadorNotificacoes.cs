/*
 * Notification contract: setup, sending with an optional scheduled time and parameter, receiving
 * with a parameter, and a NotificacaoRecebida event.
 */
using System;

namespace Eldavo.RalveNix.Core.Helpers
{
    public interface IGerenciadorNotificacoes
    {
        void Initialize();
        void EnviarNotificacao(string title, string message, string page, DateTime? notifyTime = null, string param = null);
        void ReceberNotificacao(string title, string message, string page, string param);
        event EventHandler NotificacaoRecebida;
    }
}
