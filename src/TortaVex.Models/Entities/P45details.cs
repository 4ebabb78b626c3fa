/*
 * P45 details for order type 4; AnnualSalary comes from the employer section of the request, the
 * other fields from the item section.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class P45details
    {
        [Key]
        public int P45detailsId { get; set; }
        public int CustomerId { get; set; }
        public string AnnualSalary { get; set; }
        public int SalaryAmountTypeId { get; set; }
        public string TaxOfficeName { get; set; }
        public string ReferrenceNumber { get; set; }
        public int P45itemId { get; set; }
        /// <summary>
        /// Date of birth kept as text, copied unchanged from P45DOB.
        /// </summary>
        public string Dob { get; set; }

        public virtual P45itemMaster P45item { get; set; }
        public virtual SalaryAmountTypeMaster SalaryAmountType { get; set; }
    }
}
