using System;
using System.IO;

namespace Lanvevo.AntiMalware.Shared.Constants
{
    public static class Application
    {
        /// <summary>
        /// The program's folder.
        /// </summary>
        public static string BaseDirectoryPath => AppDomain.CurrentDomain.BaseDirectory;
    }

    public static class SDK
    {
        /// <summary>
        /// The scan engine's trace file.
        /// </summary>
        public static string TracerPath => Path.Combine(Application.BaseDirectoryPath, "SDKTracer.log");
    }
}
