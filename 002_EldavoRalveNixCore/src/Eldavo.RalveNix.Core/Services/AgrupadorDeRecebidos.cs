/*
 * Turns payment records into view models, one per IdParcela in first-seen order, while records
 * whose ÉPagamentoÀVista() is true each get their own entry. Every kept entry then fills its
 * installment total from the full input list.
 */
using AutoMapper;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Services
{
    public class AgrupadorDeRecebidos
    {
        private readonly IMapper _mapper;

        public AgrupadorDeRecebidos(IMapper mapper)
        {
            _mapper = mapper;
        }
        public virtual IEnumerable<RecebidoViewModel> TransformarEmViewModelAgrupandoPorParcela(IEnumerable<VendaRecebido> recebidos)
        {
            var recebidosViewModel = new List<RecebidoViewModel>();
            foreach (var recebidoDoBanco in recebidos)
            {
                // Example: records with IdParcela 5, 5 and 7, none à vista, yield two entries: the
                // first 5 and the 7.
                if (recebidoDoBanco.ÉPagamentoÀVista() || !recebidosViewModel.Any(e => e.IdParcela == recebidoDoBanco.IdParcela))
                {
                    var recebidoParaAdicionar = _mapper.Map<RecebidoViewModel>(recebidoDoBanco);
                    recebidoParaAdicionar.PreencherValorTotalRecebidoDaParcela(recebidos.ToList());
                    recebidosViewModel.Add(recebidoParaAdicionar);
                }
            }
            return recebidosViewModel;
        }
    }
}
