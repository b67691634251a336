namespace Lanvevo.AntiMalware.Core.Models
{
    /// <summary>
    /// The latest update's description, also saved as data/UpdateConfig.json.
    /// </summary>
    public class Update
    {
        public string LatestVersion { get; set; }

        public bool ForceUpdate { get; set; }

        public string InstalledURL { get; set; }

        public string PortableURL { get; set; }

        public string WhatsNewURL { get; set; }

        public string SetupParameters { get; set; }

        public string InstalledMD5 { get; set; }
    }
}
