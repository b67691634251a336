/*
 * Plain data for one partner's branding: its id, the BrandInfo texts and links, and the DesignInfo
 * display choices. The classes only hold values and have no logic, checks or defaults, so an unset
 * string stays null and an unset flag stays false.
 */
namespace Lanvevo.AntiMalware.Core.Models
{
    /// <summary>
    /// A partner's "brand" resource.
    /// </summary>
    public class PartnerInfo
    {
        public int PartnerId { get; set; }

        public BrandInfo BrandInfo { get; set; }

        public DesignInfo Design { get; set; }
    }

    /// <summary>
    /// Links are held as plain strings and are never checked here to be well-formed.
    /// </summary>
    public class BrandInfo
    {
        public string BrandName { get; set; }

        public string CompanyName { get; set; }

        public string ProductName { get; set; }

        public string FullProductName { get; set; }

        public string WebsiteUrl { get; set; }

        public string ProductUrl { get; set; }

        public string BuyNowUrl { get; set; }

        public string ActivationGuideUrl { get; set; }

        public string ThankYouPageUrl { get; set; }

        public string UninstallUrl { get; set; }

        public string SupportPageUrl { get; set; }

        public string WhatsNewUrl { get; set; }

        public string EULA { get; set; }

        public string DefaultDirName { get; set; }

        public bool HasCert { get; set; }

        public string AboutDescription { get; set; }
    }

    public class DesignInfo
    {
        public bool FormBackgroundImg { get; set; }

        public bool ShowBrandIcon { get; set; }

        public bool ShowBrandTitle { get; set; }

        public bool TransparentHeader { get; set; }

        /// <summary>
        /// Colors are strings that are not parsed here, so a bad value only shows up where a reader
        /// converts it.
        /// </summary>
        public string TabBackColor { get; set; }

        public string HeaderColor { get; set; }

        public string FormColor { get; set; }

        public string DetectionFormColor { get; set; }

        public string SettingsMenuColor { get; set; }
    }
}
