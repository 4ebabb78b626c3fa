/*
 * Every value is held as a string, totals and quantities included. In the shown code only
 * InsertPayslipDetails writes here, creating the object when a request has none.
 */
namespace TortaVex.Models
{
    // What the client carries from each answer into its next request.
    public class ActiveContext
    {
        public string CustomerID { get; set; }
        /// <summary>
        /// Set to "ZN" followed by the customer id padded to six digits.
        /// </summary>
        public string InvoiceNumber { get; set; }
        public string OrderNumber { get; set; }
        public string EmailAddress { get; set; }
        public string PaymentMethod { get; set; }
        public string PayType { get; set; }
        public string sReference { get; set; }
        public string invTotal { get; set; }
        public string ItemsQty { get; set; }
        public string ItemsDesc { get; set; }
        public string ItemsAmt { get; set; }
        public string ItemsTotalQty { get; set; }
        public string ExpiryMonth { get; set; }
        public string ExpiryYear { get; set; }
    }
}
