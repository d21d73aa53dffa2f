/*
 * Client store with single and bulk inserts, free-text search, a listing scoped to the logged-in
 * user, lookup by Guid and update.
 */
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IClientesRepositório
    {
        Task InserirCliente(Cliente cliente);

        Task InserirClientes(IEnumerable<Cliente> clientes);

        Task<IEnumerable<Cliente>> PesquisarClientes(string textoDaPesquisa);

        Task<IEnumerable<Cliente>> ObterTodosClientesDoUsuárioLogado();

        Task<Cliente> ObterCliente(Guid idCliente);

        Task AtualizarCliente(Cliente cliente);
    }
}
