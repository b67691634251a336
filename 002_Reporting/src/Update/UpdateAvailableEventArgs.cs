/*
 * Holds what UpdateManager copies from a newer update to UpdateAvailable subscribers: the version,
 * the force flag, the setup parameters and its three URLs.
 */
using System;

namespace Lanvevo.AntiMalware.Core.Update
{
    public class UpdateAvailableEventArgs : EventArgs
    {
        public bool IsForceUpdate { get; set; }

        public string LatestVersion { get; set; }

        public string PortableURL { get; set; }

        public string InstalledURL { get; set; }

        public string WhatsNewURL { get; set; }

        public string SetupParameters { get; set; }
    }
}
