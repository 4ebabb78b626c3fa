/*
 * The lookup lists the order form needs, one per seeded lookup table; OrderTypes holds the item
 * types whose ids are the orderType values.
 */
using System.Collections.Generic;
using TortaVex.Models.Entities;

namespace TortaVex.Models
{
    public class PayslipsOrderPageData
    {
        public List<TitleMaster> Titles { get; set; }
        public List<ItemTypeMaster> OrderTypes { get; set; }
        public List<SalaryAmountTypeMaster> SalaryTypes { get; set; }
        public List<SalaryTypeMaster> SalaryPaidTypes { get; set; }
        public List<PayslipTypeMaster> PayslipTypes { get; set; }
        public List<TaxYearMaster> TaxYears { get; set; }
        public List<DeliveryTypeMaster> DeliveryTypes { get; set; }
        public List<ExtraItemMaster> ExtraItemMasters { get; set; }
    }
}
