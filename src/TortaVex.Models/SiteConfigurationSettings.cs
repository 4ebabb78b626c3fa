/*
 * Holds site settings that Program binds from the "SiteConfigurationSettings" configuration
 * section, with each property filled from the key of the same name.
 */
namespace TortaVex.Models
{
    public class SiteConfigurationSettings
    {
        public string FolderName { get; set; }
        public string sFileExtension { get; set; }
        public string sInvoiceOutput { get; set; }
        public string sNoEmailAddress { get; set; }
        public string sCompanyEmailAddress { get; set; }
        public string sCompanyName { get; set; }
        public string sSSLPageLocation { get; set; }
        public bool ONLINE_CARD_PAYMENTS { get; set; }
        public string sSmtpHost { get; set; }
        /// <summary>
        /// Stays 0 when the key is absent.
        /// </summary>
        public int iSmtpPort { get; set; }
    }
}
