/*
 * One chosen extra item for a customer, with an optional description; InsertExtraDetails adds one
 * row per call.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class ExtraDetails
    {
        [Key]
        public int ExtraDetailsId { get; set; }
        public int CustomerId { get; set; }
        public int ExtraItemId { get; set; }
        public string Description { get; set; }

        public virtual ExtraItemMaster ExtraItem { get; set; }
    }
}
