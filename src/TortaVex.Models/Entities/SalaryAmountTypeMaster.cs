/*
 * Entity row for a salary amount type: an integer key and its name.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class SalaryAmountTypeMaster
    {
        [Key]
        public int SalaryAmountTypeId { get; set; }
        public string SalaryAmountType { get; set; }
    }
}
