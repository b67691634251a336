/*
 * Decides whether a newer setup build is needed, downloads it and checks its MD5 into the data
 * folder, records the accepted update as a JSON config, and later runs that setup. CheckUpdate is
 * the first stage: it compares versions, reuses or fetches <version>.exe, and on success writes
 * UpdateConfig.json and raises UpdateAvailable. Update is the second stage and works only from
 * that saved config, so it returns NO_UPDATE_FOUND_CODE until CheckUpdate has saved one. The data
 * folder under the application base directory is the only state the stages share, and
 * CleanTempUpdateFiles empties it of setups and config.
 */
using System;
using System.IO;
using System.Linq;
using Lanvevo.AntiMalware.Shared.Logging;
using Lanvevo.AntiMalware.Core.Models;
using Lanvevo.AntiMalware.Shared.Utils;
using Lanvevo.AntiMalware.Core.Http;
using Lanvevo.AntiMalware.Shared.Extensions;
using Newtonsoft.Json;
using Lanvevo.AntiMalware.SDK;
using Lanvevo.AntiMalware.Core.Utils;
using Lanvevo.AntiMalware.Shared.Constants;

namespace Lanvevo.AntiMalware.Core.Update
{
    public class UpdateManager
    {
        /// <summary>
        /// Return codes of Update. When the user triggers the update, Update returns the setup
        /// process's own exit code instead, so callers can receive values other than these four.
        /// </summary>
        private const int UPDATE_SUCCEEDED_CODE = 0;
        private const int UPDATE_FAILED_CODE = 1;
        private const int NO_UPDATE_FOUND_CODE = 2;
        private const int NO_FORCE_UPDATE_CODE = 3;

        /// <summary>
        /// Handed to the CloudConnector of each download when set; if it is left null, no handler
        /// is attached.
        /// </summary>
        public Func<bool> OnProxyAuthenticationRequired;

        /// <summary>
        /// Raised synchronously on the calling thread, only once a verified setup file and a fresh
        /// config are both on disk.
        /// </summary>
        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        /// <summary>
        /// Raised only when the offered version does not map to a larger integer than the installed
        /// one.
        /// </summary>
        public event EventHandler UpdateNotAvailable;

        /// <summary>
        /// Raised only for MD5 verification failures, with IsVerificationError true; download, disk
        /// and config errors are only logged.
        /// </summary>
        public event EventHandler<UpdateFailedEventArgs> UpdateFailed;

        /// <summary>
        /// Checks for update and shows right event related with latest update info
        /// </summary>
        public void CheckUpdate(Models.Update latestUpdateInfo)
        {
            // Versions compare as the integers Helper.GetVersionAsInt yields; equal values count
            // as up to date, so only a strictly greater latest version goes on.
            int latestVersion = Helper.GetVersionAsInt(latestUpdateInfo.LatestVersion);
            int currentVersion = Helper.GetVersionAsInt();

            Logger.Info("Checking updates... CurrentVersion: {0} LatestVersion: {1}", currentVersion, latestVersion);

            if (latestVersion <= currentVersion)
            {
                Logger.Info("Product is up to date. Version: {0}", currentVersion);
                OnUpdateNotAvailable();
                return;
            }

            // The same version string names the file here and in DownloadUpdate, VerifyUpdate and
            // Update, so all of them point at data\<LatestVersion>.exe.
            var setupPath = GetSetupFilePath(latestUpdateInfo.LatestVersion);

            // A file left by an earlier run skips the download but is still checked against
            // InstalledMD5 first; a mismatch deletes it inside VerifyMD5, so the next CheckUpdate
            // downloads it again.
            if (IsAlreadyExists(setupPath))
            {
                Logger.Info("{0} setup file is already on disk. Let's verify it.", latestUpdateInfo.LatestVersion);

                if (!VerifyUpdate(latestUpdateInfo))
                {
                    Logger.Error(new ArgumentException("Setup file MD5 is missing or corrupted!"), "Update could not be verifed!");
                    OnUpdateFailed(new UpdateFailedEventArgs { IsVerificationError = true, LatestUpdateInfo = latestUpdateInfo });
                    return;
                }

                // The config is rewritten even for a reused file so that Update sees this update's
                // version, ForceUpdate and parameters rather than those of an earlier check.
                var configPath = GetUpdateConfigFilePath();

                // Failures here and in the save return without raising any event; if the delete
                // succeeded but the save failed, no config remains and Update returns
                // NO_UPDATE_FOUND_CODE.
                if (!DeleteUpdateConfigIfExists(configPath))
                {
                    Logger.Error("Cannot delete update config file to save fresh one. LatestVersion: {0}, Force: {1}", latestUpdateInfo.LatestVersion, latestUpdateInfo.ForceUpdate);
                    return;
                }

                if (!SaveUpdateConfig(configPath, latestUpdateInfo))
                {
                    Logger.Error("Cannot save fresh update config file. LatestVersion: {0}, Force: {1}", latestUpdateInfo.LatestVersion, latestUpdateInfo.ForceUpdate);
                    return;
                }

                OnUpdateAvailable(new UpdateAvailableEventArgs
                {
                    IsForceUpdate = latestUpdateInfo.ForceUpdate,
                    InstalledURL = latestUpdateInfo.InstalledURL,
                    LatestVersion = latestUpdateInfo.LatestVersion,
                    PortableURL = latestUpdateInfo.PortableURL,
                    SetupParameters = latestUpdateInfo.SetupParameters,
                    WhatsNewURL = latestUpdateInfo.WhatsNewURL
                });

                return;
            }

            // DownloadUpdate fetches the file, verifies it and saves the config, and it raises
            // UpdateFailed itself on a verification failure; any false result ends here without
            // UpdateAvailable.
            if (!DownloadUpdate(latestUpdateInfo))
                return;

            OnUpdateAvailable(new UpdateAvailableEventArgs
            {
                IsForceUpdate = latestUpdateInfo.ForceUpdate,
                InstalledURL = latestUpdateInfo.InstalledURL,
                LatestVersion = latestUpdateInfo.LatestVersion,
                PortableURL = latestUpdateInfo.PortableURL,
                SetupParameters = latestUpdateInfo.SetupParameters,
                WhatsNewURL = latestUpdateInfo.WhatsNewURL
            });
        }

        /// <summary>
        /// Updates the product by using update config option
        /// </summary>
        /// <param name="byUser">If triggered this method takes user as triggerer by user active input</param>
        /// <returns>When Exit Code of SetupExitCode.Succeeded this method returns SetupExitCode.Succeeded (0),
        /// when SetupExitCode.Failed this method returns SetupExitCode.Failed (1), weird situation this method returns any other integer</returns>
        public int Update(bool byUser = false)
        {
            // Everything below comes from UpdateConfig.json as CheckUpdate saved it, not from the
            // server.
            Logger.Info("################## Update is being started. ByUser: {0} ##################", byUser);

            var configPath = GetUpdateConfigFilePath();

            if (!File.Exists(configPath))
            {
                Logger.Info("No update config file was found yet.");
                return NO_UPDATE_FOUND_CODE;
            }

            if (!ReadUpdateConfig(configPath, out Models.Update updateInfo))
            {
                // The existence test is repeated in the log to tell a file that vanished after the
                // check from one that exists but could not be read or parsed.
                Logger.Error("Cannot read update config info. Exists: {0}", File.Exists(GetUpdateConfigFilePath()));
                return UPDATE_FAILED_CODE;
            }

            // This runs before the force/user gate, so once the new version is installed a
            // leftover config yields UPDATE_SUCCEEDED_CODE even for a non-forced update.
            if (Helper.GetVersionAsInt() >= Helper.GetVersionAsInt(updateInfo.LatestVersion))
            {
                Logger.Info("Product is up to date. Version: {0}", Helper.GetVersionString());
                return UPDATE_SUCCEEDED_CODE;
            }

            // Example: ForceUpdate false and byUser false return 3; either flag being true goes on
            // to run the setup.
            if (!updateInfo.ForceUpdate && !byUser)
            {
                Logger.Info("It is not force update and not triggerd by user. Skipped.");
                return NO_FORCE_UPDATE_CODE;
            }

            Logger.Info("Updating.... CurrentVersion: {0} - LatestVersion: {1} - Parameters: {2}", Helper.GetVersionString(), updateInfo.LatestVersion, updateInfo.SetupParameters);

            // A user-triggered update runs the setup directly through Helper.RunProcess and
            // returns its exit code as it is; status is only logged.
            if (byUser)
            {
                Logger.Warn("Update scheduled task could not be run. Trying to run ourself as administrator to update.");

                var status = Helper.RunProcess(GetSetupFilePath(updateInfo.LatestVersion), updateInfo.SetupParameters, out var exitCode, out var processOutput);

                Logger.Info("Update has been run by user. Result: {0}, ExitCode: {1}, Output: {2}", status, exitCode, processOutput);

                return exitCode;
            }

            // The path is quoted so that spaces in the base directory survive, while the
            // parameters are appended unquoted. Example: version 2.1.0 with parameters /S gives
            // "<base>\data\2.1.0.exe" /S.
            var updateCommand = string.Format("\"{0}\" {1}", GetSetupFilePath(updateInfo.LatestVersion), updateInfo.SetupParameters);

            Logger.Debug("Update command: {0}", updateCommand);

            // On this path success means only that RunAsUser returned true; no setup exit code is
            // available here, so 0 is returned.
            if (!SDKManager.Instance.RunAsUser(updateCommand))
            {
                Logger.Error(new InvalidOperationException("Could not be run setup file for force update"), "Cannot run setup file.");
                return UPDATE_FAILED_CODE;
            }

            return UPDATE_SUCCEEDED_CODE;
        }

        /// <summary>
        /// Clean temporary downloaded update files from disk
        /// </summary>
        public void CleanTempUpdateFiles()
        {
            try
            {
                Logger.Info("Cleaning temporary update files...");

                // Every .exe in the data folder is removed, not just the current version's setup,
                // along with UpdateConfig.json; other files stay.
                var directoryPath = Path.Combine(Lanvevo.AntiMalware.Shared.Constants.Application.BaseDirectoryPath, "data");
                // A missing data folder throws here and is caught by the outer handler, so nothing
                // is deleted and only an error is logged.
                var files = Directory.GetFiles(directoryPath);

                Logger.Info("There are {0} file(s) in temporary data directory.", files.Count());

                foreach (var filePath in files)
                {
                    // Both comparisons are case-sensitive, so a file ending in .EXE is kept.
                    if (Path.GetExtension(filePath) != ".exe" && Path.GetFileName(filePath) != "UpdateConfig.json")
                    {
                        continue;
                    }

                    Logger.Info("Deleting {0} temporary update file...", filePath);

                    // The per-file catch lets one failing delete be logged without stopping the
                    // rest of the loop.
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Cannot delete file {0}", filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occurred while cleaning temporary update files.");
            }
        }

        /// <summary>
        /// Downloads latest update from speceified URL and verifies it
        /// </summary>
        /// <param name="latestUpdateInfo">Update Info that latest version will be downlaoded</param>
        /// <returns>True or False value related with Update Available or Not</returns>
        private bool DownloadUpdate(Models.Update latestUpdateInfo)
        {
            try
            {
                Logger.Info("Checking if there is a need to download version {0} from {1}", latestUpdateInfo.LatestVersion, latestUpdateInfo.InstalledURL);

                var setupFullPath = GetSetupFilePath(latestUpdateInfo.LatestVersion);

                Logger.Info("Connecting to cloud for downloading version {0}...", latestUpdateInfo.LatestVersion);

                using (var httpConn = new CloudConnector())
                {
                    // The handler is attached only when one is set, and only for the lifetime of
                    // this connector.
                    if (OnProxyAuthenticationRequired != null)
                    {
                        httpConn.OnProxyAuthenticationRequired += OnProxyAuthenticationRequired;
                    }

                    Logger.Info("Downloading version {0}...", latestUpdateInfo.LatestVersion);

                    // The download always comes from InstalledURL; PortableURL is never used to
                    // fetch.
                    var cloudResponse = httpConn.DownloadData(latestUpdateInfo.InstalledURL, null, null);

                    // A non-success status returns false after logging cloudResponse.Error; no
                    // event is raised.
                    if (!cloudResponse.IsSuccessStatusCode)
                    {
                        Logger.Error(cloudResponse.Error, "Version {0} downloading has been failed.", latestUpdateInfo.LatestVersion);
                        return false;
                    }

                    Logger.Info("Version {0} has been downloaded successfully.", latestUpdateInfo.LatestVersion);

                    // The whole response body is held in memory and written to disk in one call.
                    if (!CreateSetupFileOnDisk(setupFullPath, cloudResponse.RawResponse, latestUpdateInfo.LatestVersion))
                    {
                        Logger.Error("Cannot create Version {0} file on disk.", latestUpdateInfo.LatestVersion);
                        return false;
                    }

                    // Verification reads the file back from disk, so it checks what was written
                    // rather than the bytes in memory; a mismatch deletes the file.
                    if (!VerifyUpdate(latestUpdateInfo))
                    {
                        Logger.Error(new ArgumentException("Setup file MD5 is missing or corrupted!"), "Update could not be verifed!");
                        OnUpdateFailed(new UpdateFailedEventArgs { IsVerificationError = true, LatestUpdateInfo = latestUpdateInfo });
                        return false;
                    }

                    var configPath = GetUpdateConfigFilePath();

                    // This is the same delete-then-save order as for a reused file, so the config
                    // is only ever written after its setup passed verification.
                    if (!DeleteUpdateConfigIfExists(configPath))
                    {
                        Logger.Error("Cannot delete update config file.");
                        return false;
                    }

                    if (!SaveUpdateConfig(configPath, latestUpdateInfo))
                    {
                        Logger.Error("Cannot save update config file.");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Anything thrown outside the helpers, for example by CloudConnector, becomes
                // false with only a log entry.
                Logger.Error(ex, "An error occurred while downloading setup file.");
                return false;
            }
        }

        /// <summary>
        /// Verifies downloaded setup file with MD5 of itself
        /// </summary>
        private bool VerifyUpdate(Models.Update latestUpdateInfo)
        {
            Logger.Info("Verifying update...");

            var setupFullPath = GetSetupFilePath(latestUpdateInfo.LatestVersion);

            // An empty or null expected hash fails verification at once; VerifyMD5 is not called,
            // so the file is not deleted in this case.
            if (latestUpdateInfo.InstalledMD5.IsNullOrEmpty())
            {
                Logger.Error("Setup file MD5 is missing!");
                return false;
            }

            if (!VerifyMD5(setupFullPath, latestUpdateInfo.InstalledMD5))
            {
                Logger.Error("Setup file MD5 is corrupted! LatestVersion: {0}", latestUpdateInfo.LatestVersion);
                return false;
            }

            Logger.Info("Update is verified successfully.");

            return true;
        }

        private bool DeleteUpdateConfigIfExists(string configFilePath)
        {
            try
            {
                Logger.Info("Deleting update config file from {0}", configFilePath);

                // A missing file counts as success, so this method returns false only when
                // File.Delete throws.
                if (!File.Exists(configFilePath))
                {
                    Logger.Info("Update config file does not exist. Path: {0}", configFilePath);
                    return true;
                }

                File.Delete(configFilePath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occurred while deleting update config file. Path: {0}", configFilePath);
                return false;
            }
        }

        private bool SaveUpdateConfig(string configFilePath, Models.Update latestUpdateInfo)
        {
            try
            {
                Logger.Info("Saving update config file. LatestVersion: {0}, Path: {1}", latestUpdateInfo.LatestVersion, configFilePath);

                // The whole Models.Update is serialized with default Newtonsoft settings, the same
                // type ReadUpdateConfig deserializes, so ForceUpdate, SetupParameters,
                // LatestVersion and InstalledMD5 carry over into Update.
                using (var file = Helper.CreateFile(configFilePath))
                {
                    using (var writer = new StreamWriter(file))
                    {
                        var serializer = new JsonSerializer();
                        serializer.Serialize(writer, latestUpdateInfo);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while saving update config. Version: {0}", latestUpdateInfo.LatestVersion);
                return false;
            }
        }

        private bool ReadUpdateConfig(string configFilePath, out Models.Update updateInfo)
        {
            // An out value must be set on every path, so it starts as null and stays null when
            // reading or parsing throws.
            updateInfo = null;

            try
            {
                Logger.Info("Reading update config file from {0}...", configFilePath);

                var json = File.ReadAllText(configFilePath);

                Logger.Debug("Update config file content: {0}", json);

                updateInfo = JsonConvert.DeserializeObject<Models.Update>(json);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex, "Cannot read update config file");
                return false;
            }
        }

        /// <summary>
        /// Check if the setup file exists on disk or not
        /// </summary>
        /// <param name="setupFullPath">Full path of the file including file name with extension</param>
        /// <returns>True or false</returns>
        private bool IsAlreadyExists(string setupFullPath)
        {
            // Only presence is tested here; the caller verifies the content before reusing the
            // file.
            var exists = File.Exists(setupFullPath);

            Logger.Info("Checking file exists in {0}. Exists: {1}", setupFullPath, exists);

            return exists;
        }

        /// <summary>
        /// Verify update file via MD5; a file that does not match is deleted, so that it is downloaded again
        /// </summary>
        /// <param name="setupFullPath">Full path of the file including file name with extension</param>
        /// <param name="actualMD5">Expected MD5 of the setup file</param>
        /// <returns>True or false</returns>
        private bool VerifyMD5(string setupFullPath, string actualMD5)
        {
            try
            {
                Logger.Info("Computing setup file md5. Path: {0}", setupFullPath);

                // The whole setup is read into memory to hash it; a missing or unreadable file
                // throws and returns false through the catch without deleting anything.
                var computedMD5 = MD5Utils.ComputeMD5(File.ReadAllBytes(setupFullPath));

                Logger.Info("MD5 computed. ComputedMD5: {0} - ActualMD5: {1}", computedMD5, actualMD5);

                // The string comparison is ordinal and case-sensitive, so InstalledMD5 must use
                // the same format and letter case as MD5Utils.ComputeMD5.
                if (computedMD5 != actualMD5)
                {
                    // Deleting a mismatched file makes the next CheckUpdate download it again
                    // instead of reusing it; if the delete throws, the catch still returns false.
                    File.Delete(setupFullPath);
                }

                return computedMD5 == actualMD5;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Setup file MD5 compute failed. ActualMD5: {0}", actualMD5);
                return false;
            }
        }

        /// <summary>
        /// Creates setup file on disk with the bytes
        /// </summary>
        /// <param name="setupfullPath">Full path of the file including file name with extension</param>
        /// <param name="file">The bytes of the setup file</param>
        /// <param name="version">The version of the setup file</param>
        private bool CreateSetupFileOnDisk(string setupfullPath, byte[] file, string version)
        {
            try
            {
                // A failure to create or write the file returns false, and DownloadUpdate stops
                // before verification.
                using (var fileStream = Helper.CreateFile(setupfullPath))
                {
                    fileStream.Write(file, 0, file.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Setup file creation failed", version);
                return false;
            }
        }

        /// <summary>
        /// Get the full path of the configuration json file
        /// </summary>
        private string GetUpdateConfigFilePath()
        {
            // CleanTempUpdateFiles matches this same file name and folder, so renaming it here
            // needs the same change there.
            var filePath = Path.Combine(Lanvevo.AntiMalware.Shared.Constants.Application.BaseDirectoryPath, "data", "UpdateConfig.json");

            Logger.Debug("Update Config File Path: {0}", filePath);

            return filePath;
        }

        /// <summary>
        /// Composes setup file name by using latest version variable
        /// </summary>
        /// <param name="latestVersion">Latest version info come from database</param>
        private string GetSetupFilePath(string latestVersion)
        {
            // Example: LatestVersion 2.1.0 gives <BaseDirectoryPath>\data\2.1.0.exe, which
            // CleanTempUpdateFiles later removes with any other .exe there.
            var filePath = Path.Combine(Lanvevo.AntiMalware.Shared.Constants.Application.BaseDirectoryPath, "data", $"{latestVersion}.exe");

            Logger.Debug("Setup File Path: {0}", filePath);

            return filePath;
        }

        /// <summary>
        /// These are protected virtual so a subclass can intercept each event; the null-conditional
        /// call skips raising when no handler is subscribed.
        /// </summary>
        protected virtual void OnUpdateAvailable(UpdateAvailableEventArgs e)
        {
            UpdateAvailable?.Invoke(this, e);
        }

        protected virtual void OnUpdateNotAvailable()
        {
            UpdateNotAvailable?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUpdateFailed(UpdateFailedEventArgs e)
        {
            UpdateFailed?.Invoke(this, e);
        }
    }
}
