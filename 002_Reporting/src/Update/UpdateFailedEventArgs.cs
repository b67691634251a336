/*
 * Holds the failed update's info for UpdateFailed subscribers and flags whether verification
 * caused the failure.
 */
using System;

namespace Lanvevo.AntiMalware.Core.Update
{
    public class UpdateFailedEventArgs : EventArgs
    {
        public Models.Update LatestUpdateInfo { get; set; }

        public bool IsVerificationError { get; set; } = false;
    }
}
