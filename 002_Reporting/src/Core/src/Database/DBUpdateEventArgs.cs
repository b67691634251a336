/*
 * Carries the state of a database update to event subscribers: status, result and error code are
 * fixed when the arguments are built, while the progress value stays writable.
 */
using System;
using Lanvevo.AntiMalware.Core.Http;
using Lanvevo.AntiMalware.Core.Models;
using Lanvevo.AntiMalware.Core.Settings;
using Lanvevo.AntiMalware.Core.Utils;
using Lanvevo.AntiMalware.SDK;
using Lanvevo.AntiMalware.Shared.Extensions;
using Lanvevo.AntiMalware.Shared.Logging;
using Lanvevo.AntiMalware.Shared.Utils;
using Newtonsoft.Json;

namespace Lanvevo.AntiMalware.Core.Database
{
    public class DBUpdateEventArgs : EventArgs
    {
        public DBUpdateEventArgs(DBUpdateStatus status, DBUpdateResult result, DBUpdateErrorCode errorCode, int progressPercentage)
        {
            Status = status;
            Result = result;
            ErrorCode = errorCode;
            ProgressPercentage = progressPercentage;
        }

        public DBUpdateStatus Status { get; private set; }

        public DBUpdateResult Result { get; private set; }

        public DBUpdateErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Unlike the other properties, this one has a public setter, so any holder of the
        /// arguments can change the percentage.
        /// </summary>
        public int ProgressPercentage { get; set; }
    }
}
