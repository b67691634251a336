/*
 * One list row made from a saved report: Id plus date, type and result text.
 */
namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class ScanReportRow
    {
        public string Id { get; set; }

        public string DateTime { get; set; }

        public string Type { get; set; }

        public string Result { get; set; }
    }
}
