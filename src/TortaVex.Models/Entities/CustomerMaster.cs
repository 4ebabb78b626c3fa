/*
 * The root row of an order, one per InsertPayslipDetails call; its generated CustomerId is
 * repeated as a plain value by each detail table.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class CustomerMaster
    {
        [Key]
        public int CustomerId { get; set; }
        public int TitleId { get; set; }
        public string Forename { get; set; }
        public string Surname { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string Ninumber { get; set; }
        public string Taxcode { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string OrderTakenBy { get; set; }
        /// <summary>
        /// Neither is set on insert; OrderStatusId is filled later by UpdateOrderStatus.
        /// </summary>
        public double? TotalCost { get; set; }
        public int? OrderStatusId { get; set; }

        /// <summary>
        /// Linked through TitleId by naming convention.
        /// </summary>
        public virtual TitleMaster Title { get; set; }
    }
}
