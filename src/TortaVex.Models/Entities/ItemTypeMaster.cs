/*
 * Entity row for an item type: an integer key and the type's name.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class ItemTypeMaster
    {
        [Key]
        public int ItemTypeId { get; set; }
        public string ItemType { get; set; }
    }
}
