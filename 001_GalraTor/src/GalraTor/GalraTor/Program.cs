/*
 * Builds a false-positive entry per command-line path (full path, MD5 of its bytes, length), hands
 * the list to FPReportService, then shows a success or error box picked by the bool Send returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lanvevo.AntiMalware.Core.Notifications;
using Lanvevo.AntiMalware.Core.Utils;
using Lanvevo.AntiMalware.UI.Dialogs;
using Lanvevo.AntiMalware.UI.Services;

namespace Lanvevo.AntiMalware.UI
{
    /// <summary>
    /// GalraTor FILE...: reports the files as false positives and shows the outcome.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Each file is read whole; a missing path throws here, before anything is sent.
            var fpReportObjects = args.Select(file => new FPReportObject
            {
                ObjectPath = Path.GetFullPath(file),
                MD5 = MD5Utils.ComputeMD5(File.ReadAllBytes(file)),
                Size = (uint)new FileInfo(file).Length
            }).ToList();

            // The callback opens the proxy dialog and yields true only when that dialog closes
            // with OK.
            var sent = new FPReportService(() => new dlgProxyAuthenticator().ShowDialog() == DialogResult.OK, fpReportObjects).Send();

            new dlgMessageBox(sent ? "Report sent" : "Report failed",
                sent ? "The false positive report has been sent." : "The false positive report could not be sent.",
                sent ? MessageType.Success : MessageType.Error, MessageBoxButtonPair.OK, true).ShowDialog();
        }
    }
}
