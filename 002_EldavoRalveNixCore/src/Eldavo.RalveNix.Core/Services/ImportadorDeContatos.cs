/*
 * Reads the device's contact list, turns each contact into a Cliente with name, email and up to
 * one cellular and one residential number chosen by digit count, and saves the named ones to the
 * client repository in pages. ImportarContatos runs the whole flow: fetch, map, drop nameless
 * clients, sort by name, then insert page by page. The stop flag is the only state shared between
 * calls. PararImportação sets it and ResetarStatusImportação clears it, and ImportarContatos never
 * clears it itself, so after a stop the reset must be called before another import, or the loop
 * inserts nothing.
 */
using Plugin.ContactService;
using Plugin.ContactService.Shared;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Extensions;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services
{
    public class ImportadorDeContatos
    {
        private readonly IContactService _contactService;
        private readonly IClientesRepositório _clientesRepositório;

        /// <summary>
        /// Digit counts drive both the choice and the padding of numbers: cellular has 11 digits
        /// with the area code or 9 without, and residential has 10 or 8.
        /// </summary>
        private const int DígitosCelularComDDD = 11;
        private const int DígitosCelularSemDDD = 9;
        private const int DígitosResidencialComDDD = 10;
        private const int DígitosResidencialSemDDD = 8;

        /// <summary>
        /// Read only at the top of each page loop, so a stop takes effect between pages and the
        /// page already being inserted still completes.
        /// </summary>
        private bool _devePararImportação;

        public ImportadorDeContatos(IContactService contactService, IClientesRepositório clientesRepositório)
        {
            _contactService = contactService;
            _clientesRepositório = clientesRepositório;
        }

        public virtual async Task ImportarContatos()
        {
            var contatos = await _contactService.GetContactListAsync();

            // Name filtering happens after mapping, so contacts without a name are still mapped
            // but then discarded.
            var clientes = MapearContatosParaClientes(contatos)
                .Where(x => !string.IsNullOrWhiteSpace(x.Nome))
                .OrderBy(x => x.Nome)
                .ToList();

            var tamanhoPágina = 25;
            int página = 0;

            var clientesPagina = clientes.Take(tamanhoPágina).ToList();

            //Usar página ao invés de take e skip direto pq é possível que o skip atrapalhe quando a lista de clientes estiver 
            //sendo alterada pela inserção
            while (clientesPagina.Count > 0 && !_devePararImportação)
            {
                await _clientesRepositório.InserirClientes(clientesPagina);
                página++;

                // With 60 clients, pages 0, 1 and 2 insert 25, 25 and 10 clients; page 3 skips 75
                // and takes nothing, so the loop ends.
                clientesPagina = clientes.Skip(página * tamanhoPágina).Take(tamanhoPágina).ToList();
            }
        }

        public virtual void ResetarStatusImportação()
        {
            _devePararImportação = false;
        }

        public virtual void PararImportação()
        {
            _devePararImportação = true;
        }

        private IEnumerable<Cliente> MapearContatosParaClientes(IEnumerable<Contact> contatos)
        {
            var clientes = new List<Cliente>();

            foreach (var contato in contatos)
            {
                // Both extractors receive the same list, and their length rules (at least 11 or
                // exactly 9, against exactly 10 or 8) never accept the same number.
                var números = contato.NormalizarNúmerosParaImportação().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

                var clienteConvertido = new Cliente()
                {
                    Nome = contato.Name,
                    Email = contato.Email,
                    Celular = ExtrairCelular(números),
                    TelefoneResidencial = ExtrairTelefoneResidencial(números),
                };

                clientes.Add(clienteConvertido);
            }

            return clientes;
        }

        private static string ExtrairCelular(List<string> númerosNormalizados)
        {
            if (númerosNormalizados == null || !númerosNormalizados.Any())
            {
                return null;
            }

            // Takes the first number with 9 digits or with 11 or more. A 9-digit number is padded
            // to 11 with two leading zeros, and a 13-digit number keeps only its last 11 digits.
            string celularSomenteNúmeros = númerosNormalizados.FirstOrDefault(x => x.Length >= DígitosCelularComDDD || x.Length == DígitosCelularSemDDD);

            if (string.IsNullOrEmpty(celularSomenteNúmeros))
                return null;

            celularSomenteNúmeros = celularSomenteNúmeros.PadLeft(DígitosCelularComDDD, '0');

            string telefone = celularSomenteNúmeros.Substring(celularSomenteNúmeros.Length - DígitosCelularComDDD);

            return telefone;
        }

        private static string ExtrairTelefoneResidencial(List<string> númerosNormalizados)
        {
            if (númerosNormalizados == null || !númerosNormalizados.Any())
            {
                return null;
            }

            // Only exactly 10 or 8 digits qualify, so unlike the cellular rule, longer numbers are
            // ignored. An 8-digit number gets two leading zeros.
            string telefoneSomenteNúmeros = númerosNormalizados.FirstOrDefault(x => x.Length == DígitosResidencialComDDD || x.Length == DígitosResidencialSemDDD);

            if (string.IsNullOrEmpty(telefoneSomenteNúmeros))
                return null;

            telefoneSomenteNúmeros = telefoneSomenteNúmeros.PadLeft(DígitosResidencialComDDD, '0');

            string telefone = telefoneSomenteNúmeros.Substring(telefoneSomenteNúmeros.Length - DígitosResidencialComDDD);

            return telefone;
        }
    }
}
