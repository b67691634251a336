/*
 * Builds a false-positive report and posts it to a cloud endpoint. The constructor serializes the
 * supplied report objects to JSON and collects client information, storing each as a
 * gzip-compressed entry keyed by a type name. Callers may add further entries through
 * AddDataToReport before calling Send. Send builds the URL from the base address and the collected
 * entries, posts every entry as form data, and returns whether the reply status was OK.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Lanvevo.AntiMalware.Core.Http;
using Lanvevo.AntiMalware.Core.Rebrands;
using Lanvevo.AntiMalware.Core.Settings;
using Lanvevo.AntiMalware.Core.Utils;
using Lanvevo.AntiMalware.Shared.Constants;
using Lanvevo.AntiMalware.Shared.Extensions;
using Lanvevo.AntiMalware.Shared.Logging;
using Newtonsoft.Json;

namespace Lanvevo.AntiMalware.UI.Services
{
    public class FPReportService
    {
        public Func<bool> OnProxyAuthenticationRequired;

        private readonly CompressionUtils compressionUtils;
        /// <summary>
        /// Values are stored already compressed, so Send passes them on without further processing.
        /// </summary>
        private readonly Dictionary<string, byte[]> dataList; /*<Type,Data>*/

        public FPReportService(Func<bool> ProxyAuthenticationRequiredEventHandler, List<FPReportObject> fpReportObjects)
        {
            // Using += means a null handler leaves the delegate null, which is why Send checks it
            // before forwarding.
            OnProxyAuthenticationRequired += ProxyAuthenticationRequiredEventHandler;
            var debugDumpFileCollector = new DebugDumpFileCollector(RebrandManager.Paths.LocalAppDataPath, RebrandManager.Paths.LogFilePath, Shared.Constants.SDK.TracerPath, RebrandManager.Paths.ReportFilesDir);
            compressionUtils = new CompressionUtils();
            dataList = new Dictionary<string, byte[]>();

            var fpData = JsonConvert.SerializeObject(fpReportObjects);

            AddDataToReport("fp", Encoding.UTF8.GetBytes(fpData));
            AddDataToReport("ClientInfo.txt.gz", debugDumpFileCollector.CollectClientInfo());
        }

        public void AddDataToReport(string type, byte[] data)
        {
            if (type.IsNullOrEmpty())
            {
                Logger.Warn("DataType is null or empty. Will be ignored.");
                return;
            }
            if (data.IsNullOrEmpty())
            {
                Logger.Warn("Data is null or empty. Will be ignored. DataType: {0}", type);
                return;
            }
            // Dictionary.Add throws ArgumentException on a duplicate key, so adding a type that
            // already exists fails instead of replacing it, including "fp" and
            // "ClientInfo.txt.gz", which the constructor adds.
            dataList.Add(type, compressionUtils.GzipCompress(data, type));
        }

        public bool Send()
        {
            // The URL depends on the collected entries as well as the base address, so every
            // AddDataToReport call must come before Send.
            string url = URLBuilder.BuildCloudURL(AppSettings.Cloud.FalsePositiveBaseURL, dataList);
                
            CloudResponseMessage response;
            
            using (var cloudConnector = ConnectionHelper.Connect())
            {
                if (OnProxyAuthenticationRequired != null)
                {
                    cloudConnector.OnProxyAuthenticationRequired += OnProxyAuthenticationRequired;
                }
                Logger.Debug("Sending false positive report to cloud... Url: {0}", url);

                // No plain form fields are sent; the whole payload travels as the compressed
                // entries.
                response = cloudConnector.PostForm(url, new Dictionary<string, string>(), dataList);

                Logger.Debug("Response received from false positive report cloud. HttpStatusCode: {0} Response: {1}", response.StatusCode, response.StringResponseAsUTF8);
            }

            // Only exactly 200 counts as success; any other code, including other 2xx codes,
            // returns false.
            if (response.StatusCode != HttpStatusCode.OK)
            {

                Logger.Debug("False positive report cloud responded an with an error code. Sending error report has been cancelled. HttpStatusCode: {0}, Response: {1}",
                    response.StatusCode,
                    response.StringResponseAsUTF8);

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// The constructor serializes a list of these with JsonConvert into the "fp" entry, so the
    /// property names become the JSON field names.
    /// </summary>
    public class FPReportObject
    {
        public string ObjectPath { get; set; }
        public string MD5 { get; set; }
        public string Detection { get; set; }
        public string Publisher { get; set; }
        public uint Size { get; set; }
        public string FPSource { get; set; }

        public FPReportObject()
        {
        }
    }
}
