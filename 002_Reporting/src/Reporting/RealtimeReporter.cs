/*
 * Declares a reporter with an empty constructor and no state or behavior.
 */
using Lanvevo.AntiMalware.Shared.Logging;

namespace Lanvevo.AntiMalware.Core.Reporting
{
    public class RealtimeReporter
    {
        public RealtimeReporter()
        {

        }
    }
}
