/*
 * Enums for a database update's reason, error, stage and outcome.
 */
namespace Lanvevo.AntiMalware.Core.Database
{
    public enum DBUpdateReason
    {
        None,
        MissingConfigFile,
        NotExists,
        CloudForce,
        Range
    }

    public enum DBUpdateErrorCode
    {
        None,
        InsufficientMemory,
        Unexpected
    }

    public enum DBUpdateStatus
    {
        Checking,
        Downloading,
        Completed
    }

    public enum DBUpdateResult
    {
        /// <summary>
        /// The first member is 0, so an unset DBUpdateResult reads as Succeeded.
        /// </summary>
        Succeeded,
        Failed
    }
}
