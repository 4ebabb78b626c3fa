/*
 * The card fields a request sends for a payment, shaped like the CardDetails columns; CustomerID
 * names the customer to add a row for, or the row to overwrite on update. InsertCardDetailsTO
 * extends it with order fields.
 */
namespace TortaVex.Models
{
    public class InsertCardDetails
    {
        public int CustomerID { get; set; }
        public int CardTypeID { get; set; }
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
        public string TransactionNumber { get; set; }
    }
}
