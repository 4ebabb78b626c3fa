/*
 * Delivery services with their charge; the context seeds five, the first of them free.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class DeliveryTypeMaster
    {
        [Key]
        public int DeliveryTypeId { get; set; }
        public string DeliveryTypeName { get; set; }
        public double Price { get; set; }
    }
}
