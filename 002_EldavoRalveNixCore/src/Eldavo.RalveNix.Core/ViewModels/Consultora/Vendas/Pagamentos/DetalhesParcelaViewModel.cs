/*
 * Wraps one installment as a read-only display item. It copies the number and receipt date,
 * records whether the sale was cancelled, and builds TextoParaExibição from these on each read.
 */
using Eldavo.RalveNix.Core.Models;
using System;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DetalhesParcelaViewModel
    {
        public string TextoParaExibição
        {
            get { return CriarTextoParaExibição(); }
        }

        public int NúmeroParcela { get; private set; }

        public DateTimeOffset DataRecebimento { get; private set; }

        public bool PertenceÀVendaCancelada { get; private set; }

        public DetalhesParcelaViewModel(VendaParcela parcela, bool vendaCancelada = false)
        {
            NúmeroParcela = parcela.NúmeroParcela;
            DataRecebimento = parcela.DataRecebimento;
            PertenceÀVendaCancelada = vendaCancelada;
        }

        // Se a venda estiver cancelada, mostrar só o número da parcela
        private string CriarTextoParaExibição()
        {
            if (PertenceÀVendaCancelada)
            {
                return $"Parcela {NúmeroParcela}";
            }

            // For example, installment 3 gives "3x - " followed by the date as day/month/year. The
            // / characters take the current culture's date separator.
            return $"{NúmeroParcela}x - {DataRecebimento.ToString("dd/MM/yyyy")}";
        }
    }
}
