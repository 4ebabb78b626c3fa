/*
 * A card payment stored against a customer id: InsertCardDetails adds a row and UpdateCardDetails
 * overwrites the first row for that customer, both through CopyCard.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class CardDetails
    {
        [Key]
        public int CardDetailsId { get; set; }
        public int CustomerId { get; set; }
        public int CardTypeId { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string CardNumber { get; set; }
        public string SecurityCode { get; set; }
        public int ExpiryMonth { get; set; }
        /// <summary>
        /// ExpiryYear is a long while the other date parts are int; the request model uses the same
        /// types, so values copy across without conversion.
        /// </summary>
        public long ExpiryYear { get; set; }
        public int IssueNumber { get; set; }
        public int IssueMonth { get; set; }
        public int IssueYear { get; set; }
        public double TotalPrice { get; set; }
        public string TransactionNumber { get; set; }
    }
}
