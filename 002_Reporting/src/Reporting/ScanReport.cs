/*
 * Models one scan's report, which ScanReporter saves as a JSON file named by Id. The constructor
 * stamps the local time and derives Id from it before anything else is set. Callers then attach
 * ScanInfo and detections, and later rewrite a detection's action or clean result by its Id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanvevo.AntiMalware.Shared.Logging;

namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class ScanReport
    {
        /// <summary>
        /// Day comes before month and the month has no leading zero, so Ids do not sort by time;
        /// two reports made in the same second get the same Id and file name.
        /// </summary>
        public const string ID_FORMAT = "yyyy-dd-M--HH-mm-ss";

        public ScanReport()
        {
            ReportDate = DateTime.Now;
            // Id is derived only here, so assigning ReportDate later leaves Id unchanged.
            Id = ReportDate.ToString(ID_FORMAT);
            ReportVersion = 1;
            ScanInfo = new ScanInfo();
            DetectionObjects = new List<DetectionObject>();
        }

        public string Id { get; set; }

        public DateTime ReportDate { get; set; }

        public int ReportVersion { get; set; }

        public ScanInfo ScanInfo { get; set; }
        
        public TimeSpan Duration { get; set; }

        // detections
        public List<DetectionObject> DetectionObjects { get; set; }

        public void AddScanInfo(ScanInfo scanInfo)
        {
            ScanInfo = scanInfo;

            Logger.Debug("ScanInfo added to report. ScanInfo: {0}", JsonConvert.SerializeObject(scanInfo));
        }

        public void AddDetection(DetectionObject detectionObject)
        {
            DetectionObjects.Add(detectionObject);

            Logger.Debug("DetectionObject added to report. DetectionObject: {0}", JsonConvert.SerializeObject(detectionObject));
        }

        public void UpdateDetectionAction(uint detectionId, string action)
        {
            Logger.Info("Updating scan action for detection... DetectionId: {0}", detectionId);

            // detectionId must belong to an added detection; otherwise FirstOrDefault gives null
            // and the next line throws NullReferenceException.
            var updatedObject = DetectionObjects.FirstOrDefault(d => d.Id == detectionId);
            var wasExcluded = updatedObject.Action == "Exclude";
            updatedObject.Action = action;
            // Only the exact, case-sensitive string "Exclude" counts toward ExcludedObjects, once a
            // detection; changing it from "Exclude" to another action takes it off again.
            if (action == "Exclude" && !wasExcluded)
            {
                this.ScanInfo.ExcludedObjects++;
            }
            else if (action != "Exclude" && wasExcluded)
            {
                this.ScanInfo.ExcludedObjects--;
            }
        }

        public void UpdateCleanResult(uint detectionId, string result)
        {
            Logger.Info("Updating clean result for detection... DetectionId: {0}", detectionId);

            // Same precondition as UpdateDetectionAction; unlike that method, no counter in
            // ScanInfo changes here.
            var updatedObject = DetectionObjects.FirstOrDefault(d => d.Id == detectionId);
            updatedObject.CleanResult = result;
        }

        public void SetDuration(TimeSpan duration)
        {
            Duration = duration;
        }
       }
}
