/*
 * Title lookup for customers, seeded from Mr to Dr; ToString returns the title text.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class TitleMaster
    {
        [Key]
        public int TitleId { get; set; }
        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
