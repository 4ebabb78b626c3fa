/*
 * The delivery address for a customer, written only when isDeliveryDetails is set; DeliveryTypeId
 * picks the service and its charge.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class DeliveryDetails
    {
        [Key]
        public int DeliveryDetailsId { get; set; }
        public int CustomerId { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public int DeliveryTypeId { get; set; }

        /// <summary>
        /// Linked through DeliveryTypeId by naming convention.
        /// </summary>
        public virtual DeliveryTypeMaster DeliveryType { get; set; }
    }
}
