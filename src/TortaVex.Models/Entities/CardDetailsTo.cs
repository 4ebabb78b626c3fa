/*
 * A card payment stored against an order number instead of a customer id, with the time it was
 * first saved; the Table attribute maps it to the CardDetailsTO table rather than to the class
 * name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TortaVex.Models.Entities
{
    [Table("CardDetailsTO")]
    public partial class CardDetailsTo
    {
        [Key]
        public int CardDetailsToId { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// Set at insert only; the update picks the newest waiting row of an order by this value.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public int CardTypeId { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string CardNumber { get; set; }
        public string SecurityCode { get; set; }
        public int ExpiryMonth { get; set; }
        public long ExpiryYear { get; set; }
        public int IssueNumber { get; set; }
        public int IssueMonth { get; set; }
        public int IssueYear { get; set; }
        public double TotalPrice { get; set; }
        public string Email { get; set; }
        public string OrderTakenBy { get; set; }
        /// <summary>
        /// Holds "Issuer authentication required" while a payment waits, the exact text
        /// UpdateCardDetailsTO searches for.
        /// </summary>
        public string TransactionNumber { get; set; }
    }
}
