/*
 * Card type lookup; the context seeds ids 1 to 4, which CardTypeId on both card tables holds.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class CardTypeMaster
    {
        [Key]
        public int CardTypeId { get; set; }
        public string CardType { get; set; }
    }
}
