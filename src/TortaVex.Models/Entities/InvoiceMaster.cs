/*
 * An invoice row; InsertInvoice binds parameters named after these columns, all but Email and the
 * key, and the provider adds no rows here through Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class InvoiceMaster
    {
        [Key]
        public int InvoiceId { get; set; }
        public int CustomerId { get; set; }
        public string Invoice { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public string InvoiceToPrint { get; set; }
        public string Email { get; set; }
    }
}
