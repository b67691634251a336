using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Lanvevo.AntiMalware.Shared.Utils
{
    public static class Helper
    {
        /// <summary>
        /// "a.b.c.d" as one number, two digits a part after the first, so a newer version gives a larger number.
        /// </summary>
        public static int GetVersionAsInt(string version)
        {
            var parts = version.Split('.');
            var result = 0;
            for (int i = 0; i < 4; i++)
            {
                result = result * 100 + (i < parts.Length ? int.Parse(parts[i]) : 0);
            }

            return result;
        }

        public static int GetVersionAsInt()
        {
            return GetVersionAsInt(GetVersionString());
        }

        public static string GetVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Creates or overwrites the file, making its missing folders first.
        /// </summary>
        public static FileStream CreateFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Runs the program to its end and captures its output. False when it could not be started.
        /// </summary>
        public static bool RunProcess(string path, string arguments, out int exitCode, out string output)
        {
            exitCode = -1;
            output = string.Empty;
            try
            {
                var startInfo = new ProcessStartInfo(path, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(startInfo))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "Cannot run process {0}", path);
                return false;
            }
        }

        public static void OpenURL(string url)
        {
            Process.Start(url);
        }
    }
}
