using TortaVex.Models;

namespace TortaVex.Web.Models
{
    public class SuccessDataRequestModel
    {
        public string google { get; set; }
        public string bank { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    // The defaults are SuccessController's: an order with no delivery chosen goes by ordinary post.
    public class SuccessDataResponseModel
    {
        public string PayType { get; set; } = "Order";
        public string DeliveryMessage { get; set; } = "through Royal Mail post, within 1 to 3 working day(s),";
        public string InvoiceNumber { get; set; }
        public string strbankorder { get; set; }
        public ActiveContext activeContext { get; set; }
    }
}
