/*
 * Gzips bytes in memory; name is used only in the log line.
 */
using System.IO;
using System.IO.Compression;
using Lanvevo.AntiMalware.Shared.Logging;

namespace Lanvevo.AntiMalware.Core.Utils
{
    public class CompressionUtils
    {
        public byte[] GzipCompress(byte[] data, string name)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }

                // The array is read only after the gzip stream is disposed, which writes its
                // footer; ToArray still works on the closed MemoryStream.
                var compressed = output.ToArray();
                Logger.Debug("{0} compressed from {1} to {2} bytes.", name, data.Length, compressed.Length);
                return compressed;
            }
        }
    }
}
