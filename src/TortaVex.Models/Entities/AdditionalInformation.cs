/*
 * Optional fax and email requests and free text for a customer, stored by InsertOtherDetails when
 * isAdditionalDetails is set.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class AdditionalInformation
    {
        [Key]
        public int AdditionalInformationId { get; set; }
        public int CustomerId { get; set; }
        public bool? FaxRequired { get; set; }
        public bool? EmailRequired { get; set; }
        public string Description { get; set; }
    }
}
