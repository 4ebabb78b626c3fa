using TortaVex.Models;

namespace TortaVex.Web.Models
{
    public class SuccessDataRequestModel
    {
        public string google { get; set; }
        public string bank { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class SuccessDataResponseModel
    {
        public string PayType { get; set; }
        public string DeliveryMessage { get; set; }
        public string InvoiceNumber { get; set; }
        public string strbankorder { get; set; }
        public ActiveContext activeContext { get; set; }
    }
}
