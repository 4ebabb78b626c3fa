/*
 * The payslip part of an order, written for order types 1 and 2: how many, over which dates, at
 * which pay frequency and for which priced item.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TortaVex.Models.Entities
{
    public partial class PayslipDetails
    {
        [Key]
        public int PayslipDetailsId { get; set; }
        public int CustomerId { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Both dates may be null.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int PayslipTypeId { get; set; }
        public int PayslipItemTypeId { get; set; }

        public virtual PayslipItemTypeMaster PayslipItemType { get; set; }
        public virtual PayslipTypeMaster PayslipType { get; set; }
    }
}
