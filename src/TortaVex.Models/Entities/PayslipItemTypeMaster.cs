/*
 * A priced payslip item; the context seeds one, with Price 35.00 and AdditionalCost 5.00.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class PayslipItemTypeMaster
    {
        [Key]
        public int PayslipItemTypeId { get; set; }
        public string PayslipItemType { get; set; }
        public double Price { get; set; }
        public double AdditionalCost { get; set; }
    }
}
