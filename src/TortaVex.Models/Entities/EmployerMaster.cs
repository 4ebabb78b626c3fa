/*
 * The customer's employer, one row per InsertPayslipDetails call, written once the customer row
 * has its id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class EmployerMaster
    {
        [Key]
        public int EmployerId { get; set; }
        public int CustomerId { get; set; }
        public string EmployerName { get; set; }
        public string EmployerAddress { get; set; }
        public string EmployerPostcode { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Text, not a number; a null in the request becomes an empty string.
        /// </summary>
        public string AnnualSalary { get; set; }
        public int SalaryAmountTypeId { get; set; }
        public int SalaryTypeId { get; set; }

        /// <summary>
        /// Both lookups are linked through the Id property of the same name by convention.
        /// </summary>
        public virtual SalaryAmountTypeMaster SalaryAmountType { get; set; }
        public virtual SalaryTypeMaster SalaryType { get; set; }
    }
}
