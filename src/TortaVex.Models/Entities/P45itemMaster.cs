/*
 * P45 item with its price; the context seeds one, at 30.00.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class P45itemMaster
    {
        [Key]
        public int P45itemId { get; set; }
        public string P45itemName { get; set; }
        public double Price { get; set; }
    }
}
