/*
 * Runs the core's jobs in order: prints the brand, checks for an update using the JSON model read
 * from args[0] and runs Update, hands the URL in args[1] to EDBUpdater, writes one scan report,
 * then prints every stored report and the totals. A missing argument throws
 * IndexOutOfRangeException when it is first read, after the earlier steps have already run.
 */
using System;
using System.IO;
using Lanvevo.AntiMalware.Core.Database;
using Lanvevo.AntiMalware.Core.Rebrands;
using Lanvevo.AntiMalware.Core.Reporting;
using Lanvevo.AntiMalware.Core.Update;
using Lanvevo.AntiMalware.SDK;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// Example UPDATE.json EDBCHECKURL: the core's jobs against the cloud stand-in.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Brand: {0} (partner {1})", RebrandManager.BrandInfo.FullProductName, RebrandManager.Global.PartnerId);
            Console.WriteLine("Reports: {0}", RebrandManager.Paths.ReportFilesDir);

            var updateManager = new UpdateManager();
            // Handlers are attached before CheckUpdate so that any event it raises gets printed.
            updateManager.UpdateAvailable += (s, e) => Console.WriteLine("UpdateAvailable: {0}", e.LatestVersion);
            updateManager.UpdateNotAvailable += (s, e) => Console.WriteLine("UpdateNotAvailable");
            updateManager.UpdateFailed += (s, e) => Console.WriteLine("UpdateFailed: verification error {0}", e.IsVerificationError);
            updateManager.CheckUpdate(JsonConvert.DeserializeObject<Lanvevo.AntiMalware.Core.Models.Update>(File.ReadAllText(args[0])));
            Console.WriteLine("Update by user, exit code: {0}", updateManager.Update(byUser: true));

            var edbPath = Path.Combine(RebrandManager.Paths.LocalAppDataPath, "edb.dat");
            new EDBUpdater(edbPath, Path.Combine(RebrandManager.Paths.LocalAppDataPath, "edb.json")).Update(args[1]);
            // FileInfo.Length throws for a missing file, so the Exists check prints 0 instead.
            Console.WriteLine("EDB: {0} bytes", File.Exists(edbPath) ? new FileInfo(edbPath).Length : 0);

            var scanReporter = ScanReporter.GetInstance(RebrandManager.Paths.ReportFilesDir);
            var scanReport = scanReporter.CreateNewScanReport();
            scanReport.AddScanInfo(new ScanInfo { ProductName = RebrandManager.BrandInfo.ProductName, ScanType = SCAN_TYPE.SmartScan, ScanStatus = SCAN_STATUS.Completed, ScanDate = DateTime.Now, ScannedObjects = 100, DetectedObjects = 1 });
            // args[0] doubles as the detected object's path, and Id 1 is the number
            // UpdateDetectionAction names on the next line.
            scanReport.AddDetection(new DetectionObject { Id = 1, Object = args[0], Detection = "Example.Detection" });
            scanReport.UpdateDetectionAction(1, "Quarantine");
            scanReport.SetDuration(TimeSpan.FromSeconds(5));
            scanReporter.GenerateReport(scanReport);

            foreach (var row in scanReporter.GetScanReports())
            {
                Console.WriteLine("Report {0}: {1}, {2}, {3}", row.Id, row.DateTime, row.Type, row.Result);
            }

            var stats = scanReporter.GenerateScanStats();
            Console.WriteLine("Scans: {0}, detections: {1}, clean: {2}", stats.ScanCount, stats.DetectionCount, stats.CleanCount);
        }
    }
}
