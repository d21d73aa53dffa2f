/*
 * Holds the two slugs and the expiration date that this type's requests need.
 * PossuiDadosParaRequisição tells whether both slugs are filled.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class DadosParaRequisiçãoMuxiDTO
    {
        public string SlugCustomer { get; set; }
        public string SlugMerchant { get; set; }
        public DateTime DtExpiration { get; set; }

        /// <summary>
        /// True only when both slugs are neither null nor empty; DtExpiration is not checked.
        /// Virtual, so a subclass may change the test.
        /// </summary>
        public virtual bool PossuiDadosParaRequisição()
        {
            return !string.IsNullOrEmpty(SlugCustomer) && !string.IsNullOrEmpty(SlugMerchant);
        }
    }
}
