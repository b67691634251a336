/*
 * Loads one partner's branding from resources embedded in the executing assembly and serves it
 * through nested static classes. The static constructor opens the resource set for the configured
 * partner id, switches to partner 2 when that set has no usable "brand" entry, and decodes the
 * "brand" bytes as UTF-8 JSON into PartnerInfo. Names, URLs, flags and colors are read from that
 * parsed PartnerInfo, while the icon, images and HTML are fetched from the chosen resource set on
 * each access. Paths combine per-user local app data with the brand's DefaultDirName.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using Newtonsoft.Json;
using Lanvevo.AntiMalware.Core.Models;
using Lanvevo.AntiMalware.Core.Settings;

namespace Lanvevo.AntiMalware.Core.Rebrands
{
    public static class RebrandManager
    {
        /// <summary>
        /// Parsed once from the chosen set's "brand" JSON; every text, flag and color property
        /// reads through it.
        /// </summary>
        private static readonly PartnerInfo partnerInfo;
        /// <summary>
        /// The resource set the constructor settled on, either the configured partner's or partner
        /// 2's; the image, icon and HTML getters query it each time.
        /// </summary>
        private static readonly ResourceManager resourceManager;

        static RebrandManager()
        {
            resourceManager = CreateResourceManagerByPartnerId(AppSettings.Global.PartnerId);
            // Lookup throws MissingManifestResourceException when the partner's resource set is
            // not embedded, and returns null when the set exists without a "brand" entry; both
            // cases switch to partner 2.
            if (!resourceManager.TryGetObject("brand", out var obj) || obj == null)
            {
                resourceManager = CreateResourceManagerByPartnerId(2);
            }

            // If partner 2 also lacks "brand", the cast or decode here throws, and because this
            // runs in a static constructor every later use of RebrandManager fails with
            // TypeInitializationException.
            var brand = Encoding.UTF8.GetString((byte[])resourceManager.GetObject("brand"));
            partnerInfo = JsonConvert.DeserializeObject<PartnerInfo>(brand);
        }

        private static ResourceManager CreateResourceManagerByPartnerId(int partnerId)
        {
            // Invariant culture keeps the id as plain digits, so id 7 yields
            // "Lanvevo.AntiMalware.Core.Rebrands.Partner7.Resource"; creating the manager does not
            // check that the set exists, which only surfaces on lookup.
            string baseName = string.Format(CultureInfo.InvariantCulture, "Lanvevo.AntiMalware.Core.Rebrands.Partner{0}.Resource", partnerId);
            return new ResourceManager(baseName, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Returns true whenever no exception occurs, even if the object is null, so callers must
        /// also test resourceObj; only the missing-manifest exception becomes false, and any other
        /// exception propagates.
        /// </summary>
        private static bool TryGetObject(this ResourceManager resourceManager, string name, out object resourceObj)
        {
            resourceObj = null;

            try
            {
                resourceObj = resourceManager.GetObject(name);
                return true;
            }
            catch (MissingManifestResourceException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebrand's general information
        /// </summary>
        public static class Global
        {
            public static int PartnerId => partnerInfo.PartnerId;
        }

        /// <summary>
        /// Rebrand's path informations
        /// </summary>
        public static class Paths
        {
            public static string LocalAppDataPath
            {
                get
                {
                    // Computed on every access and never created on disk here; a DefaultDirName of
                    // "X" gives <LocalAppData>\X.
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandInfo.DefaultDirName);
                }
            }

            public static string LogFilePath
            {
                get
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandInfo.DefaultDirName, "logs", "EventLog.txt");
                }
            }

            public static string LanguageFilesDir
            {
                get
                {
                    // Unlike the other paths, this one sits next to the entry assembly's file
                    // rather than under local app data.
                    return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Languages");
                }
            }

            public static string ReportFilesDir
            {
                get
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandInfo.DefaultDirName, "reports");
                }
            }
        }

        /// <summary>
        /// Rebrand's brand informations
        /// </summary>
        public static class BrandInfo
        {
            public static string BrandName => partnerInfo.BrandInfo.BrandName;

            public static string CompanyName => partnerInfo.BrandInfo.CompanyName;

            public static string ProductName => partnerInfo.BrandInfo.ProductName;

            public static string FullProductName => partnerInfo.BrandInfo.FullProductName;

            public static string WebsiteUrl => partnerInfo.BrandInfo.WebsiteUrl;

            public static string ProductUrl => partnerInfo.BrandInfo.ProductUrl;

            public static string BuyNowUrl => partnerInfo.BrandInfo.BuyNowUrl;

            public static string ActivationGuideUrl => partnerInfo.BrandInfo.ActivationGuideUrl;

            public static string ThankYouPageUrl => partnerInfo.BrandInfo.ThankYouPageUrl;

            public static string UninstallUrl => partnerInfo.BrandInfo.UninstallUrl;

            public static string SupportPageUrl => partnerInfo.BrandInfo.SupportPageUrl;

            public static string WhatsNewUrl => partnerInfo.BrandInfo.WhatsNewUrl;

            public static string EULA => partnerInfo.BrandInfo.EULA;

            public static string DefaultDirName => partnerInfo.BrandInfo.DefaultDirName;

            public static bool HasCert => partnerInfo.BrandInfo.HasCert;

            public static string AboutDescription => partnerInfo.BrandInfo.AboutDescription;
        }

        public static class Design
        {
            /// <summary>
            /// Reflects only the FormBackgroundImg flag from the brand JSON; it does not check that
            /// an imgBackground resource exists.
            /// </summary>
            public static bool HasBackgroundImage => partnerInfo.Design.FormBackgroundImg;

            public static bool ShowBrandIcon => partnerInfo.Design.ShowBrandIcon;

            public static bool ShowBrandTitle => partnerInfo.Design.ShowBrandTitle;

            public static bool IsTransparentHeader => partnerInfo.Design.TransparentHeader;

            /// <summary>
            /// Each image getter fetches a fresh object from the resource set; a missing entry
            /// yields null, and an entry of another type throws InvalidCastException.
            /// </summary>
            public static Icon Icon => (Icon)resourceManager.GetObject("imgIcon");
            
            public static Bitmap BrandBadgeImage => (Bitmap)resourceManager.GetObject("imgBrandBadge");

            public static Bitmap BackgroundImage => (Bitmap)resourceManager.GetObject("imgBackground");

            public static Bitmap PCImage => (Bitmap)resourceManager.GetObject("imgPC");

            public static Bitmap PCInfectedImage => (Bitmap)resourceManager.GetObject("imgPCInfected");

            public static Color TabBackColor => ColorTranslator.FromHtml(partnerInfo.Design.TabBackColor);

            /// <summary>
            /// When TransparentHeader is set, the HeaderColor string is ignored; otherwise it is
            /// parsed as an HTML color such as "#RRGGBB" or a color name.
            /// </summary>
            public static Color HeaderColor => partnerInfo.Design.TransparentHeader ? Color.Transparent : ColorTranslator.FromHtml(partnerInfo.Design.HeaderColor);
            
            public static Color FormColor => ColorTranslator.FromHtml(partnerInfo.Design.FormColor);

            public static Color DetectionFormColor => ColorTranslator.FromHtml(partnerInfo.Design.DetectionFormColor);

            public static Color SettingsMenuColor => ColorTranslator.FromHtml(partnerInfo.Design.SettingsMenuColor);

            public static Bitmap AboutImage => (Bitmap)resourceManager.GetObject("imgAbout");
        }

        /// <summary>
        /// Rebrand's embedded files
        /// </summary>
        public static class File
        {
            public static string LicenseExpiredHTML
            {
                get
                {
                    var obj = resourceManager.GetObject("licenseExpired");
                    // A missing entry gives null; an entry that is not a string throws
                    // InvalidCastException on the cast.
                    return obj == null ? null : (string)obj;
                }
            }

            public static string LicenseRemainingHTML
            {
                get
                {
                    var obj = resourceManager.GetObject("licenseRemaining");
                    return obj == null ? null : (string)obj;
                }
            }
        }
    }
}
