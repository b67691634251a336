/*
 * Holds realtime detections; the constructor sets ReportVersion to 1 and creates an empty list, so
 * detections can be added without a null check.
 */
using System.Collections.Generic;

namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class RealtimeReport
    {
        public RealtimeReport()
        {
            ReportVersion = 1;
            DetectionObjects = new List<DetectionObject>();
        }

        public int ReportVersion { get; set; }

        public List<DetectionObject> DetectionObjects { get; set; }
    }
}
