/*
 * Static field initializers load AppSettings.json on first use of any member, and Save writes that
 * same object back. The three properties hand out its live sections, so an edit made through them
 * is exactly what Save stores.
 */
using System.IO;
using Newtonsoft.Json;

namespace Lanvevo.AntiMalware.Core.Settings
{
    /// <summary>
    /// The settings file AppSettings.json beside the program, read once and written back by Save.
    /// </summary>
    public static class AppSettings
    {
        private static readonly string filePath = Path.Combine(Shared.Constants.Application.BaseDirectoryPath, "AppSettings.json");
        /// <summary>
        /// This must follow filePath, since static initializers run in text order. A missing file
        /// or bad JSON throws TypeInitializationException and leaves the class unusable for the
        /// rest of the process; a section absent from the JSON reads as null.
        /// </summary>
        private static readonly SettingsFile settings = JsonConvert.DeserializeObject<SettingsFile>(File.ReadAllText(filePath));

        public static GlobalSettings Global => settings.Global;

        public static CloudSettings Cloud => settings.Cloud;

        public static ProxySettings Proxy => settings.Proxy;

        public static void Save()
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        private class SettingsFile
        {
            public GlobalSettings Global { get; set; }

            public CloudSettings Cloud { get; set; }

            public ProxySettings Proxy { get; set; }
        }

        public class GlobalSettings
        {
            public int PartnerId { get; set; }

            public string CUID { get; set; }
        }

        public class CloudSettings
        {
            public string FalsePositiveBaseURL { get; set; }
        }

        public class ProxySettings
        {
            public string UserName { get; set; }

            public string Password { get; set; }
        }
    }
}
