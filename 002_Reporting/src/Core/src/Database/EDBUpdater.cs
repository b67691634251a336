/*
 * Brings the local signature database on disk up to date from a cloud service and hands the result
 * to the SDK. Update drives the whole path: it reads the saved config and asks the cloud for the
 * latest record count and CRC. It then downloads either the whole database or only the bytes past
 * the current file length, and joins them to the local copy. Data on disk and on the wire is
 * XOR-masked; it is unmasked for joining and the salted CRC check, then masked again before it
 * goes to the SDK and back to disk. Every step reports failure through a bool and a log entry, and
 * a failure before the SDK accepts the data leaves the config and database files untouched.
 */
using System;
using Lanvevo.AntiMalware.Core.Http;
using Lanvevo.AntiMalware.Core.Models;
using Lanvevo.AntiMalware.Core.Settings;
using Lanvevo.AntiMalware.Core.Utils;
using Lanvevo.AntiMalware.SDK;
using Lanvevo.AntiMalware.Shared.Extensions;
using System.IO;
using Lanvevo.AntiMalware.Shared.Logging;
using System.Collections.Specialized;
using Lanvevo.AntiMalware.Shared.Utils;
using Newtonsoft.Json;
using System.Text;

namespace Lanvevo.AntiMalware.Core.Database
{
    public class EDBUpdater
    {
        /// <summary>
        /// Schema version sent to the cloud when no config exists, and stored in every config
        /// written after an update.
        /// </summary>
        private const int DB_VERSION = 1;
        /// <summary>
        /// Appended as UTF-8 bytes to the database before its CRC is taken, so the cloud CRC must
        /// be computed over the same salted data.
        /// </summary>
        private const string CRC_SALT = "CRC_SALT_PLACEHOLDER";
        /// <summary>
        /// Hex text of the mask byte; it is sent to the server in the download query and turned
        /// into an integer for every byte in XOR.
        /// </summary>
        private const string XOR_KEY = "FF";
        private static readonly CRC32Utils crc32Utils = new CRC32Utils();

        /// <summary>
        /// Database file path; its length is the offset for range downloads, and the file is
        /// overwritten after a successful SDK update.
        /// </summary>
        private readonly string edbPath;
        /// <summary>
        /// Path of the JSON config that holds the CRC, record count and version of the local
        /// database.
        /// </summary>
        private readonly string edbConfigPath;

        /// <summary>
        /// Optional callback forwarded to each CloudConnector this class creates, only when it is
        /// set; its bool result goes to the connector's proxy-authentication event.
        /// </summary>
        public Func<bool> OnProxyAuthenticationRequired;

        /// <summary>
        /// Both paths must be non-empty; a null or empty value throws ArgumentNullException with
        /// the message text passed as the parameter name.
        /// </summary>
        public EDBUpdater(string edbPath, string edbConfigPath)
        {
            if (edbPath.IsNullOrEmpty())
            {
                throw new ArgumentNullException("EDBPath cannot be null or empty!");
            }

            if (edbConfigPath.IsNullOrEmpty())
            {
                throw new ArgumentNullException("EDBConfigPath cannot be null or empty!");
            }

            this.edbPath = edbPath;
            this.edbConfigPath = edbConfigPath;
        }

        /// <summary>
        /// Runs one update pass; it does not throw, as every error is logged and ends the pass
        /// early.
        /// </summary>
        public void Update(string edbCheckURL)
        {
            try
            {
                bool force = false;
                bool shouldDownload = false;
                bool existsAndValid = true;
                // Defaults used in the cloud query when the config cannot be read: version
                // DB_VERSION and record count 0.
                uint dbVersion = DB_VERSION;
                uint recordCount = 0;
                EDBConfig edbConfig = null;
                EDBVersionResult latestEDBDetail = null;
                DBUpdateReason downloadReason = DBUpdateReason.None;

                // A missing or unreadable config marks the local copy invalid, which later forces
                // a full download.
                if (!EDBConfig.GetLatestConfig(edbConfigPath, out edbConfig))
                {
                    existsAndValid = false;
                    downloadReason = DBUpdateReason.MissingConfigFile;
                    Logger.Error("GetLatestConfig failed.");
                }
                else
                {
                    dbVersion = edbConfig.Version;
                    recordCount = edbConfig.RecordCount;
                    // A valid config without the database file is also treated as invalid.
                    if (!File.Exists(edbPath))
                    {
                        existsAndValid = false;
                        downloadReason = DBUpdateReason.NotExists;
                        Logger.Info("EDB does not exists. We will try force download.");
                    }
                }

                // Without cloud details there is nothing to compare or download, so the pass stops
                // here.
                if (!GetCloudEDBInfo(edbCheckURL, dbVersion, recordCount, out latestEDBDetail))
                {
                    Logger.Error("GetCloudEDBInfo failed.");
                    return;
                }

                // Full download when the cloud asks for it or the local copy is invalid. The
                // reason keeps the local cause (MissingConfigFile or NotExists), or becomes
                // CloudForce if the local copy was valid. Because an invalid copy always takes
                // this branch, edbConfig is only read below when it was loaded.
                if (latestEDBDetail.ForceDownload || !existsAndValid)
                {
                    force = true;
                    shouldDownload = true;
                    downloadReason = existsAndValid ? DBUpdateReason.CloudForce : downloadReason;
                    Logger.Info("Cloud response force download. We will try force download");
                }
                else if (edbConfig.RecordCount < latestEDBDetail.RecordCount)
                {
                    force = false;
                    shouldDownload = true;
                    downloadReason = DBUpdateReason.Range;
                    Logger.Info("We will try range download");
                }

                if (!shouldDownload)
                {
                    Logger.Info("EDB is up-to-date. LatestEDBInfo: {0}", latestEDBDetail.ToString());
                    return;
                }

                // The file on disk is masked byte for byte, so its length equals the plain length;
                // a 1000-byte file requests Range "1000-" and the reply holds only the newer
                // bytes.
                long fromRange = force ? 0 : new FileInfo(edbPath).Length;

                byte[] newSignatures = null;
                // No end offset is passed, so the requested range is always open-ended.
                if (!DownloadEDB(latestEDBDetail.URL, fromRange, null, downloadReason, out newSignatures))
                {
                    Logger.Error("Download EDB failed! LatestEDBInfo: {0}", latestEDBDetail.ToString());
                    return;
                }

                // The download arrives masked; unmasking here gives plain bytes for joining and
                // for the CRC.
                newSignatures = XOR(newSignatures);
                byte[] edb = newSignatures;

                // For a partial download the local file is unmasked and the new bytes are appended
                // after it, so the CRC below covers the whole database.
                if (!force)
                {
                    byte[] localEDB;
                    DBUpdateErrorCode localEDBErrorCode = DBUpdateErrorCode.None;
                    if (!ReadLocalEDB(edbPath, out localEDB, out localEDBErrorCode))
                    {
                        Logger.Error("ReadLocalEDB failed! ErrorCode: {0}", localEDBErrorCode.ToString());
                        return;
                    }

                    localEDB = XOR(localEDB);
                    if (!CreateNewEDB(localEDB, newSignatures, out edb))
                    {
                        Logger.Error("CreateNewEDB failed!");
                        return;
                    }
                }

                string computedCRC = string.Empty;
                if (!ComputeCRC(edb, out computedCRC))
                {
                    Logger.Error("ComputeCRC failed!");
                    return;
                }

                // The salted CRC of the full plain database must match the cloud value, compared
                // case-insensitively since both are hex text; a mismatch drops the download
                // without touching disk.
                if (!latestEDBDetail.CRC.Equals(computedCRC, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Error("EDB cloud CRC and computed CRC mismatched. CloudCRC: {0}, ComputedCRC: {1}",
                        latestEDBDetail.CRC, computedCRC);
                    return;
                }

                // Masks again, so the SDK and the file on disk receive the masked form.
                edb = XOR(edb);
                int sdkResult = SDKManager.Instance.UpdateEDB(edb);
                // A zero SDK result counts as success; only then are the config and then the
                // database file written, so a failed SDK update leaves both files as they were.
                if (sdkResult == 0)
                {
                    Logger.Info("SDK updated EDB successfully!");
                    // The config takes the computed CRC, already checked against the cloud, and
                    // the cloud record count.
                    var newConfig = new EDBConfig(computedCRC, (uint)latestEDBDetail.RecordCount, DB_VERSION, edbConfigPath);
                    newConfig.SaveToDisk();

                    File.WriteAllBytes(edbPath, edb);
                }
                else
                {
                    Logger.Error("SDK Update EDB failed! SDKErrorCode: {0}", sdkResult);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Unexpected error occurred while updating EDB.");
            }
        }

        /// <summary>
        /// Asks the cloud for the latest database details by appending version and record count as
        /// path segments to the built URL, e.g. version 1 and 500 records gives ".../1/500".
        /// Returns false on a non-success status or any exception, including a failed JSON parse.
        /// </summary>
        private bool GetCloudEDBInfo(string baseURL, uint dbVersion, uint recordCount, out EDBVersionResult latestEDBDetail)
        {
            latestEDBDetail = null;
            try
            {
                var uri = URLBuilder.BuildCloudURL(baseURL, null);
                uri += string.Format("/{0}/{1}", dbVersion, recordCount);

                using (var connector = new CloudConnector())
                {
                    if (OnProxyAuthenticationRequired != null)
                    {
                        connector.OnProxyAuthenticationRequired += OnProxyAuthenticationRequired;
                    }

                    var response = connector.GetData(uri);
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Error(response.Error, "Can not get latest edb info from cloud. Response: {0} - HttpStatusCode: {1}",
                            response.StringResponseAsUTF8, response.StatusCode);
                        return false;
                    }

                    latestEDBDetail = JsonConvert.DeserializeObject<EDBVersionResult>(response.StringResponseAsUTF8);

                    return true;
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "An error occurred while getting latest edb info from cloud.");
                return false;
            }
        }

        /// <summary>
        /// Fetches the raw bytes of the database or of its tail; the URL is built before the try
        /// block, so an exception from BuildDownloadURL is caught by Update rather than here.
        /// </summary>
        private bool DownloadEDB(string baseURL, long fromRange, long? toRange, DBUpdateReason reason, out byte[] zdb)
        {
            zdb = null;
            var downloadURL = BuildDownloadURL(baseURL, fromRange, toRange, reason);
            try
            {
                using (var connector = new CloudConnector())
                {
                    if (OnProxyAuthenticationRequired != null)
                    {
                        connector.OnProxyAuthenticationRequired += OnProxyAuthenticationRequired;
                    }

                    var response = connector.DownloadData(downloadURL, null, null);
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Error(response.Error, "Can not download edb. URL: {0} - Response: {1} - HttpStatusCode: {2}", 
                            downloadURL, response.StringResponseAsUTF8, response.StatusCode);
                        return false;
                    }

                    // The bytes are returned as received; unmasking is left to the caller.
                    zdb = response.RawResponse;
                }

                return true;
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "An error occurred while downloading edb. URL: {0} - From:{1}, To: {2}", downloadURL, fromRange, toRange);
                return false;
            }
        }

        /// <summary>
        /// Builds the download query: client version, CUID, mask key, a byte range and the numeric
        /// reason. The range is "from-to" with an end offset and "from-" without one, e.g. 0 and no
        /// end gives "0-" for a full download.
        /// </summary>
        private string BuildDownloadURL(string baseURL, long fromRange, long? toRange, DBUpdateReason reason)
        {
            var queryStringCollection = new NameValueCollection();
            queryStringCollection.Add("vi", Helper.GetVersionAsInt().ToString());
            queryStringCollection.Add("cuid", AppSettings.Global.CUID);
            queryStringCollection.Add("xor", XOR_KEY);

            if (toRange.HasValue)
            {
                queryStringCollection.Add("Range", string.Format("{0}-{1}", fromRange, toRange.Value));
            }
            else
            {
                queryStringCollection.Add("Range", string.Format("{0}-", fromRange));
            }

            queryStringCollection.Add("Reason", ((int) reason).ToString());

            var edbDownloadURL = URLBuilder.BuildQueryString(baseURL, queryStringCollection);
            Logger.Debug("EDB download url builded: {0}", edbDownloadURL);

            return edbDownloadURL;
        }

        /// <summary>
        /// Returns the local bytes followed by the new ones; any exception from Combine is logged
        /// and reported as false.
        /// </summary>
        private bool CreateNewEDB(byte[] localEDB, byte[] newSignatures, out byte[] edb)
        {
            edb = null;
            try
            {
                edb = localEDB.Combine(newSignatures);
                return true;
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Cannot create new EDB");
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file into one array sized by its length, opened with shared read access.
        /// Running out of memory is reported as InsufficientMemory, and every other failure as
        /// Unexpected.
        /// </summary>
        private bool ReadLocalEDB(string edbPath, out byte[] edb, out DBUpdateErrorCode errorCode)
        {
            edb = null;
            errorCode = DBUpdateErrorCode.None;
            try
            {
                using (var fs = new FileStream(edbPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    edb = new byte[fs.Length];
                    fs.Read(edb, 0, edb.Length);

                    return true;
                }
            }
            catch(OutOfMemoryException ex)
            {
                Logger.Error(ex, "Can not read edb due to insufficient memory.");
                errorCode = DBUpdateErrorCode.InsufficientMemory;
                return false;
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Can not read edb to check if it is corrupted or not.");
                errorCode = DBUpdateErrorCode.Unexpected;
                return false;
            }
        }

        /// <summary>
        /// Takes the CRC32 of the database followed by the salt bytes and returns it as hex text
        /// from CRC32Utils.
        /// </summary>
        private bool ComputeCRC(byte[] edb, out string crcAsHex)
        {
            crcAsHex = string.Empty;
            try
            {
                crcAsHex = crc32Utils.ComputeChecksumHex(edb.Combine(Encoding.UTF8.GetBytes(CRC_SALT)));
                return true;
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Cannot compute CRC of EDB.");
                return false;
            }
        }

        /// <summary>
        /// Returns a new array with each byte XORed with the key value, leaving the input
        /// unchanged. Applying it twice restores the original bytes, which is why the same method
        /// both masks and unmasks.
        /// </summary>
        private byte[] XOR(byte[] edb)
        {
            var resultArray = new byte[edb.Length];
            for (int i = 0; i < edb.Length; i++)
            {
                resultArray[i] = (byte)(edb[i] ^ XOR_KEY.HexToInt());
            }

            return resultArray;
        }

        /// <summary>
        /// On-disk record of the installed database: its CRC, record count and version, stored as
        /// JSON at the config path.
        /// </summary>
        public class EDBConfig
        {
            private readonly string _edbConfigPath;
            public uint RecordCount { get; private set; }
            public string CRC { get; private set; } = "";
            public uint Version { get; } = DB_VERSION;

            /// <summary>
            /// Rejects a zero record count and a null or empty CRC, so a config built here always
            /// describes a non-empty database.
            /// </summary>
            public EDBConfig(string crc, uint recordCount, uint version, string edbConfigPath)
            {
                if (recordCount <= 0)
                {
                    throw new ArgumentException(string.Format("RecordCount cannot be zero. RecordCount: {0}, CRC: {1}", recordCount, crc));
                }

                if (crc.IsNullOrEmpty())
                {
                    throw new ArgumentNullException("CRC cannot be null or empty!");
                }

                this.CRC = crc;
                this.RecordCount = recordCount;
                this.Version = version;
                this._edbConfigPath = edbConfigPath;
            }

            /// <summary>
            /// Reads the whole config file and deserializes it from UTF-8 JSON; a missing file, a
            /// read error or invalid JSON all give false with config left null.
            /// </summary>
            internal static bool GetLatestConfig(string edbConfigPath, out EDBConfig config)
            {
                config = null;

                try
                {
                    using (var fs = new FileStream(edbConfigPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var cfgFileAsBytes = new byte[fs.Length];
                        fs.Read(cfgFileAsBytes, 0, cfgFileAsBytes.Length);
                        config = JsonConvert.DeserializeObject<EDBConfig>(Encoding.UTF8.GetString(cfgFileAsBytes));
                    }

                    return true;
                }
                catch(Exception ex)
                {
                    Logger.Error(ex, "Cannot read latest EDB config.");
                    return false;
                }
            }

            internal static bool Exists(string edbConfigPath)
            {
                return File.Exists(edbConfigPath);
            }

            /// <summary>
            /// Serializes the public properties to JSON and writes them as UTF-8 through
            /// Helper.CreateFile; the private path field is not included. Failures are logged and
            /// give false.
            /// </summary>
            internal bool SaveToDisk()
            {
                try
                {
                    using (var fs = Helper.CreateFile(_edbConfigPath))
                    {
                        var configJSON = JsonConvert.SerializeObject(this);
                        var cfgFileAsBytes = Encoding.UTF8.GetBytes(configJSON);
                        fs.Write(cfgFileAsBytes, 0, cfgFileAsBytes.Length);

                        return true;
                    }
                }
                catch(Exception ex)
                {
                    Logger.Error(ex, "Cannot save EDB Config file. RecourdCount: {0}, CRC: {1}", RecordCount, CRC);
                    return false;
                }
            }
        }
    }
}
