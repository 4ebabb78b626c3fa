/*
 * Holds two pay-by-bank request and response pairs as plain property bags with no logic. Both
 * sides of each pair carry an ActiveContext, and only the responses add text, one of them a
 * redirect URL.
 */
using TortaVex.Models;

namespace TortaVex.Web.Models
{
    public class PayByBankDataRequestModel
    {
        public ActiveContext activeContext { get; set; }
    }

    public class PayByBankDataResponseModel
    {
        public string lblItems { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class PayByBankRequestModel
    {
        public ActiveContext activeContext { get; set; }
    }

    public class PayByBankResponseModel
    {
        public string redirectUrl { get; set; }
        public ActiveContext activeContext { get; set; }
    }
}
