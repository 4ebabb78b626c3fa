/*
 * Pay frequency lookup, seeded from Weekly to Monthly; ToString returns the name, so formatting a
 * row gives its text.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class PayslipTypeMaster
    {
        [Key]
        public int PayslipTypeId { get; set; }
        public string PayslipType { get; set; }

        public override string ToString()
        {
            return PayslipType;
        }
    }
}
