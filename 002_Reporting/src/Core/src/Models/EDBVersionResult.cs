/*
 * A plain data holder with four settable properties; ToString joins all four into one labelled
 * line of text.
 */
namespace Lanvevo.AntiMalware.Core.Models
{
    /// <summary>
    /// The cloud's answer about the latest signature database.
    /// </summary>
    public class EDBVersionResult
    {
        public string URL { get; set; }

        public string CRC { get; set; }

        public long RecordCount { get; set; }

        public bool ForceDownload { get; set; }

        public override string ToString()
        {
            // A null URL or CRC prints as empty text, because string.Format writes null arguments
            // as empty strings.
            return string.Format("URL: {0}, CRC: {1}, RecordCount: {2}, ForceDownload: {3}", URL, CRC, RecordCount, ForceDownload);
        }
    }
}
