/*
 * Message record with title and body, target economic group ids and a validity window. It also
 * stores who created and last changed it, when, and whether it was viewed.
 */
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class MensagemDTO
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// A list of int ids; it stays null if the payload leaves it out.
        /// </summary>
        public List<int> EconomicGroups { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime IncDate { get; set; }
        public string UserInc { get; set; }
        /// <summary>
        /// Nullable, unlike the creation date, so a message that was never changed can have no
        /// change date.
        /// </summary>
        public DateTime? AltDate { get; set; }
        public string UserAlt { get; set; }
        public bool Viewed { get; set; }
    }
}
