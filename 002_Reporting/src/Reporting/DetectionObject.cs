/*
 * Describes one detected item stored in scan and realtime reports; ScanReport finds it by Id to
 * rewrite Action and CleanResult, taking the first match if Ids repeat.
 */
using System;

namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class DetectionObject
    {
        public uint Id { get; set; }

        public string MD5 { get; set; }

        public string Status { get; set; }

        public string Object { get; set; }

        public string Publisher { get; set; }

        public long Size { get; set; }

        public string Detection { get; set; }

        public string Action { get; set; }

        public string CleanResult { get; set; }

        public string FileType { get; set; }

        public string DetectionSource { get; set; }
    }
}
