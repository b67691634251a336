/*
 * Builds one UTF-8 text: a header of version, OS, CUID and partner id, then one section per
 * constructor path, in the order the constructor stores them. Reading AppSettings.Global loads the
 * settings file, so a failure to load it surfaces here.
 */
using System;
using System.IO;
using System.Text;
using Lanvevo.AntiMalware.Core.Settings;
using Lanvevo.AntiMalware.Shared.Utils;

namespace Lanvevo.AntiMalware.Core.Utils
{
    /// <summary>
    /// Gathers the client info sent with a report: product, system, client and what lies at the given paths.
    /// </summary>
    public class DebugDumpFileCollector
    {
        private readonly string[] paths;

        public DebugDumpFileCollector(string localAppDataPath, string logFilePath, string tracerPath, string reportFilesDir)
        {
            paths = new[] { localAppDataPath, logFilePath, tracerPath, reportFilesDir };
        }

        public byte[] CollectClientInfo()
        {
            var info = new StringBuilder();
            info.AppendLine("ProductVersion: " + Helper.GetVersionString());
            info.AppendLine("OS: " + Environment.OSVersion);
            info.AppendLine("CUID: " + AppSettings.Global.CUID);
            info.AppendLine("PartnerId: " + AppSettings.Global.PartnerId);

            foreach (var path in paths)
            {
                info.AppendLine();
                // A null path gives a bare == heading.
                info.AppendLine("== " + path);
                // A file's text is copied whole, a directory gives one line per direct entry
                // without recursing, and a null or absent path writes (missing).
                if (File.Exists(path))
                {
                    info.AppendLine(File.ReadAllText(path));
                }
                else if (Directory.Exists(path))
                {
                    foreach (var entry in Directory.GetFileSystemEntries(path))
                    {
                        info.AppendLine(entry);
                    }
                }
                else
                {
                    info.AppendLine("(missing)");
                }
            }

            return Encoding.UTF8.GetBytes(info.ToString());
        }
    }
}
