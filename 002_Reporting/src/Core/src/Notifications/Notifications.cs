/*
 * Message-box options: the message's kind and its button pair; OK is 0 in both.
 */
namespace Lanvevo.AntiMalware.Core.Notifications
{
    public enum MessageType
    {
        OK,
        Success,
        Information,
        Warning,
        Error
    }

    public enum MessageBoxButtonPair
    {
        OK,
        OKCancel,
        ApplyNo,
        YesNo,
        DownloadCancel
    }
}
