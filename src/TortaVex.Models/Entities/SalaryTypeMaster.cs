/*
 * Entity row for a salary type: an integer key and its name.
 */
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class SalaryTypeMaster
    {
        [Key]
        public int SalaryTypeId { get; set; }
        public string SalaryType { get; set; }
    }
}
