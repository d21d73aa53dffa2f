/*
 * Event data for a notification, carrying a title, a message, a page name, a parameter string and
 * a scheduled time.
 */
using System;

namespace Eldavo.RalveNix.Core.Helpers
{
    public class NotificacaoEventArgs : EventArgs
    {
        public string Titulo { get; set; }

        public string Mensagem { get; set; }

        public string Page { get; set; }

        public DateTimeOffset DataAgendamento { get; set; }

        public string Param { get; set; }
    }
}
