/*
 * P60 item with its price; the context seeds one, at 30.00.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class P60itemMaster
    {
        [Key]
        public int P60itemId { get; set; }
        public string P60itemName { get; set; }
        public double Price { get; set; }
    }
}
