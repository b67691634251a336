/*
 * Stores scan reports as JSON files, one per report, in a single directory, and reads them back
 * for listing, export, lookup, deletion and totals. One shared instance is created through
 * GetInstance; the directory passed on the first call is the one used from then on. GenerateReport
 * names each file by the report Id plus ".json", and lookup and deletion rebuild that same path
 * from an Id. File and parse errors are caught and logged inside each method, which then returns
 * an empty or partial result, null or false rather than throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanvevo.AntiMalware.Shared.Logging;
using Lanvevo.AntiMalware.SDK;
using Lanvevo.AntiMalware.Shared.Utils;
using Lanvevo.AntiMalware.Core.Models;
using Lanvevo.AntiMalware.Shared.Extensions;

namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class ScanReporter
    {
        #region Variables

        /// <summary>
        /// Fixed at construction; every read, write and delete resolves files in this one
        /// directory.
        /// </summary>
        private readonly string reportDirectoryPath;
        private static readonly object _lock = new object();
        private static ScanReporter _scanReporter = null;
        #endregion

        #region Constructors

        private ScanReporter(string reportDirectoryPath)
        {
            // A null or empty path is only logged and construction continues; the directory
            // creation below may then fail and is also only logged, leaving later file calls to
            // hit their own catches.
            if (reportDirectoryPath.IsNullOrEmpty())
            {
                Logger.Error("Report files directory cannot be null or empty.");
            }

            if (!Directory.Exists(reportDirectoryPath))
            {
                try
                {
                    Logger.Info("Creating initial scan report directory... Directory: {0}", reportDirectoryPath);
                    Directory.CreateDirectory(reportDirectoryPath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to create scan report directory. Directory: {0}", reportDirectoryPath);
                }
            }

            this.reportDirectoryPath = reportDirectoryPath;
        }

        public static ScanReporter GetInstance(string reportDirectoryPath)
        {
            // Double-checked locking creates one shared instance; the path from the first call
            // wins, so a later call with another directory still gets the first instance.
            if (_scanReporter == null)
            {
                lock (_lock)
                {
                    if (_scanReporter == null)
                    {
                        _scanReporter = new ScanReporter(reportDirectoryPath);
                    }
                }
            }

            return _scanReporter;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Nothing is written until the report is passed to GenerateReport.
        /// </summary>
        public ScanReport CreateNewScanReport()
        {
            return new ScanReport();
        }

        public void GenerateReport(ScanReport scanReport)
        {
            Logger.Info("Generating scan report... ReportId: {0}", scanReport.Id);

            try
            {
                // The file name is the report's Id plus ".json", the same path that
                // GetSingleScanReport and DeleteScanReports rebuild from an Id.
                string reportFilePath = Path.Combine(reportDirectoryPath, scanReport.Id + ".json");
                Logger.Debug("Scan report file path: {0}", reportFilePath);

                using (FileStream fs = Helper.CreateFile(reportFilePath))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    var serializer = new JsonSerializer();
                    // Default serializer settings write every public property, including ScanInfo
                    // and DetectionObjects, under its own name.
                    serializer.Serialize(sw, scanReport);
                }

                Logger.Info("Scan report generated");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while generating a scan report");
            }
        }

        /// <summary>
        /// Reads every file in the directory as a report. An unreadable file is logged and skipped.
        /// </summary>
        public List<ScanReportRow> GetScanReports()
        {
            Logger.Info("Getting scan reports...");

            List<ScanReportRow> scanReports = new List<ScanReportRow>();
            // Holds the file being read so the outer catch can log it; it stays empty if listing
            // the directory fails.
            string filePath = string.Empty;
            try
            {
                // Every file in the directory is read, not only the ones ending in .json.
                string[] fileList = Directory.GetFiles(reportDirectoryPath);

                foreach (string file in fileList)
                {
                    try
                    {
                        filePath = file;
                        using (StreamReader sr = new StreamReader(file))
                        {
                            var serializer = new JsonSerializer();
                            var scanReport = (ScanReport)serializer.Deserialize(sr, typeof(ScanReport));

                            var scanReportRow = new ScanReportRow
                            {
                                Id = scanReport.Id,
                                DateTime = scanReport.ReportDate.ToString(),
                                Type = GetScanTypeString(scanReport.ScanInfo.ScanType),
                                Result = GetScanResultString(scanReport.DetectionObjects.Count)
                            };
                            scanReports.Add(scanReportRow);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "An error occured while reading scan report. Path: {0}", filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while reading scan reports. Path: {0}", filePath);
            }

            return scanReports;
        }

        public List<byte[]> GetLatestScanReports(int? takeCount = null)
        {
            if (takeCount == null)
            {
                Logger.Info("Scan report take count is not specified. Returning empty list...");
                // Returns null, not an empty list, so callers must check for null here, for an
                // empty directory and for any read failure.
                return null;
            }

            Logger.Info("Getting latest scan reports...");

            List<byte[]> scanReports = new List<byte[]>();
            try
            {
                // Newest first by last write time, across all files in the directory whatever
                // their extension.
                var fileInfoList = new DirectoryInfo(reportDirectoryPath).GetFiles().OrderByDescending(t => t.LastWriteTime).ToList();
                if (fileInfoList.IsNullOrEmpty())
                {
                    Logger.Info("No scan report could be found");
                    return null;
                }

                Logger.Info("Getting top {0} scan reports...", takeCount.Value);
                // Take caps at what exists: with five files, a count of 3 gives the three newest
                // and a count of 10 gives all five.
                fileInfoList = fileInfoList.Take(takeCount.Value).ToList();
                foreach (FileInfo item in fileInfoList)
                {
                    // Raw file bytes are returned unparsed; one unreadable file aborts the loop,
                    // and the method returns null instead of a partial list.
                    scanReports.Add(File.ReadAllBytes(item.FullName));
                }

                return scanReports;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while reading scan reports");
            }

            return null;
        }

        public ScanReport GetSingleScanReport(string reportId)
        {
            try
            {
                string filePath = Path.Combine(reportDirectoryPath, reportId + ".json");
                // A missing file or malformed JSON is caught below, and the method returns null.
                var json = File.ReadAllText(filePath);
                var scanReport = JsonConvert.DeserializeObject<ScanReport>(json);
                return scanReport;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while reading scan report: {0}", reportId);
            }

            return null;
        }

        public bool DeleteScanReports(string reportId)
        {
            if (reportId.IsNullOrEmpty())
            {
                Logger.Info("Report Id cannot be empty. Ignoring delete process...");
                return false;
            }

            Logger.Info("Deleting scan reports... ReportId: {0}", reportId);

            try
            {
                string filePath = Path.Combine(reportDirectoryPath, reportId + ".json");
                // File.Delete does not throw for a missing file, so an unknown Id still returns
                // true; a missing directory or a locked file throws, and the method returns false.
                File.Delete(filePath);
                Logger.Info("Report successfully deleted: {0}", reportId);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while deleting scan report: {0}", reportId);
            }

            return false;
        }

        /// <summary>
        /// ScanCount is every file in the directory, set before parsing, so it still counts files
        /// that fail to parse; those add nothing to the other counts.
        /// </summary>
        public ScanStats GenerateScanStats()
        {
            Logger.Info("Generating scan stats...");

            ScanStats scanStats = new ScanStats();

            try
            {
                string[] fileList = Directory.GetFiles(reportDirectoryPath);
                scanStats.ScanCount = fileList.Length;

                foreach (string file in fileList)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(file))
                        {
                            var serializer = new JsonSerializer();
                            var scanReport = (ScanReport)serializer.Deserialize(sr, typeof(ScanReport));

                            // Totals across all reports that parse; a report without ScanInfo
                            // throws here and is skipped after the warning.
                            scanStats.DetectionCount += (int)scanReport.ScanInfo.DetectedObjects;
                            // Clean objects per report are scanned minus detected; for example,
                            // 120 scanned and 3 detected add 117.
                            scanStats.CleanCount += (int)(scanReport.ScanInfo.ScannedObjects - scanReport.ScanInfo.DetectedObjects);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Failed to add scan report to scan stats. Path: {0}", file);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to create scan stats from scan reports");
            }

            return scanStats;
        }
        private static string GetScanTypeString(SCAN_TYPE value)
        {
            // The four known scan types get spaced labels; any other value falls back to its enum
            // name.
            switch (value)
            {
                case SCAN_TYPE.FullScan:
                    return "Full Scan";
                case SCAN_TYPE.SmartScan:
                    return "Smart Scan";
                case SCAN_TYPE.CustomScan:
                    return "Custom Scan";
                case SCAN_TYPE.RealtimeScan:
                    return "Realtime Scan";
            }

            return value.ToString();
        }

        private static string GetScanResultString(int detectionCount)
        {
            // Only zero detections counts as clean; one or more gives the harmful label.
            return detectionCount == 0 ? "Clean" : "Harmful objects detected";
        }
        #endregion
    }
}
