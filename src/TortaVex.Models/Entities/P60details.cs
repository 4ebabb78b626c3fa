/*
 * P60 details, written for order types 1 and 3 from the P60-prefixed item fields; a null salary
 * becomes an empty string.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class P60details
    {
        [Key]
        public int P60detailsId { get; set; }
        public int CustomerId { get; set; }
        public string AnnualSalary { get; set; }
        public int SalaryAmountTypeId { get; set; }
        public string TaxOfficeName { get; set; }
        public string ReferrenceNumber { get; set; }
        public int TaxYearId { get; set; }
        public int P60itemId { get; set; }

        public virtual P60itemMaster P60item { get; set; }
        public virtual SalaryAmountTypeMaster SalaryAmountType { get; set; }
        /// <summary>
        /// Each navigation is linked through the matching Id property by convention.
        /// </summary>
        public virtual TaxYearMaster TaxYear { get; set; }
    }
}
