/*
 * Holds the submit-order request and response shapes. Both carry a redirect URL and an
 * ActiveContext, and only the request names a customer.
 */
using TortaVex.Models;

namespace TortaVex.Web.Models
{
    public class SubmitOrderDataRequestModel
    {
        public string CustomerID { get; set; }
        public string redirectUrl { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class SubmitOrderDataResponseModel
    {
        public string redirectUrl { get; set; }
        public ActiveContext activeContext { get; set; }
    }
}
