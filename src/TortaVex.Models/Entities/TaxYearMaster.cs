/*
 * Tax year lookup for P60 rows, seeded with three years held as text; ToString returns that text.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class TaxYearMaster
    {
        [Key]
        public int TaxYearId { get; set; }
        public string TaxYear { get; set; }

        public override string ToString()
        {
            return TaxYear;
        }
    }
}
