/*
 * Totals of scans, detections and clean scans, with no checks.
 */
namespace Lanvevo.AntiMalware.Core.Models
{
    public class ScanStats
    {
        public int ScanCount { get; set; }

        public int DetectionCount { get; set; }

        public int CleanCount { get; set; }
    }
}
