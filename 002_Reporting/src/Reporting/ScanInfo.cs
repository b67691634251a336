/*
 * Carries the summary of one scan inside a ScanReport. ScanReporter reads ScanType for row labels
 * and subtracts DetectedObjects from ScannedObjects for clean totals, while ScanReport raises and
 * lowers ExcludedObjects as actions change.
 */
using System;
using Lanvevo.AntiMalware.SDK;

namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class ScanInfo
    {
        public string ProductName { get; set; }

        public SCAN_TYPE ScanType { get; set; }

        public SCAN_STATUS ScanStatus { get; set; }

        public DateTime ScanDate { get; set; }

        public string ScanDuration { get; set; }

        public uint ScannedObjects { get; set; }

        public uint DetectedObjects { get; set; }

        public uint ExcludedObjects { get; set; }

        public bool AutoUpload { get; set; }

        public string OS { get; set; }

        public string Processor { get; set; }

        public string BIOSMode { get; set; }

        public string DomainInfo { get; set; }

        public string CUID { get; set; }
    }
}
