namespace TortaVex.Models
{
    // The payment gateway's account and the secure site address; the start fills them from appsettings.json.
    public static class GlobalSiteSettings
    {
        public static string MerchantID { get; set; }
        public static string Password { get; set; }
        public static string PaymentProcessorFullDomain { get; set; }
        public static string SiteSecureBaseURL { get; set; }
    }
}
