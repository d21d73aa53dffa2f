/*
 * Schedules local reminders for receivables, each set for noon local time on the day before the
 * receipt date. A preference flag stored under "NotificacoesRecebiveis" records that the
 * confirmation was shown. Scheduling a single receivable needs that flag, but the bulk method does
 * not check it. Both paths send only reminders still in the future, and only when
 * IgnorarExecuçãoNosTestes is false, through the IGerenciadorNotificacoes resolved from
 * DependencyService, with "ContasAReceberPage" as the target.
 */
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services
{
    public class NotificadorRecebíveis
    {
        private readonly IPreferences _preferences;
        private readonly IRecebíveisRepositório _recebíveisRepositório;

        /// <summary>
        /// When true, both scheduling methods still build the messages but never reach the
        /// notification manager.
        /// </summary>
        public bool IgnorarExecuçãoNosTestes { get; set; }

        public NotificadorRecebíveis(IPreferences preferences, IRecebíveisRepositório recebíveisRepositório)
        {
            _preferences = preferences;
            _recebíveisRepositório = recebíveisRepositório;
        }

        public virtual bool ConfirmaçãoJáFoiExibida => _preferences.Get("NotificacoesRecebiveis", false);

        public virtual void GravarExibiçãoDeConfirmação()
        {
            _preferences.Set("NotificacoesRecebiveis",true);
        }

        public virtual async Task GerarNotificaçõesParaTodosRecebíveisPendentes()
        {
            var recebíveis = await _recebíveisRepositório.ObterRecebíveisAtivosFuturos();
            // Receivables are grouped by calendar day, so three receivables due the 10th and one
            // due the 12th produce two reminders.
            var datas = recebíveis.Select(x => x.DataRecebimento.Date).Distinct();
            foreach (var dateTime in datas)
            {
                var mensagemDTO = GerarNotificaçãoParaData(dateTime);
                // StartDate is already in UTC, so it is compared with UtcNow. A receivable due
                // tomorrow whose reminder time has passed gets no reminder.
                if (mensagemDTO.StartDate > DateTime.UtcNow && !IgnorarExecuçãoNosTestes)
                {
                    var gerenciadorNotificacoes = DependencyService.Get<IGerenciadorNotificacoes>();
                    gerenciadorNotificacoes.EnviarNotificacao(mensagemDTO.Title, mensagemDTO.Body, "ContasAReceberPage", mensagemDTO.StartDate);
                }
            }
        }

        public virtual async Task GerarNotificaçãoParaRecebível(Models.VendaRecebível recebível)
        {
            if (!ConfirmaçãoJáFoiExibida)
            {
                return;
            }

            // DateTime drops the offset, and the time of day does not matter because only the
            // year, month and day are used below.
            var mensagemDTO = GerarNotificaçãoParaData(recebível.DataRecebimento.DateTime);
            if (mensagemDTO.StartDate > DateTime.UtcNow && !IgnorarExecuçãoNosTestes)
            {
                var gerenciadorNotificacoes = DependencyService.Get<IGerenciadorNotificacoes>();
                gerenciadorNotificacoes.EnviarNotificacao(mensagemDTO.Title, mensagemDTO.Body, "ContasAReceberPage", mensagemDTO.StartDate);
            }
        }

        private MensagemDTO GerarNotificaçãoParaData(DateTime dateTime)
        {
            // A receipt date on the 15th gives a reminder at 12:00 local time on the 14th, which
            // is then converted to UTC.
            dateTime = dateTime.AddDays(-1);
            var lembrete = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 12, 0, 0, DateTimeKind.Local).ToUniversalTime();
            return new MensagemDTO
            {
                Id = Int32.Parse(dateTime.ToString("yyyyMMdd")),
                Body = "Organize seu dia! Veja o que você tem para receber amanhã.",
                Title = "RalveNix Eldavo",
                StartDate = lembrete,
            };
        }
    }
}
