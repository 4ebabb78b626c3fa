/*
 * Extra items with their price; the context seeds two.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class ExtraItemMaster
    {
        [Key]
        public int ExtraItemId { get; set; }
        public string ExtraItemName { get; set; }
        public double Price { get; set; }
    }
}
