/*
 * Returns a new CloudConnector on every call; none is cached.
 */
namespace Lanvevo.AntiMalware.Core.Http
{
    public static class ConnectionHelper
    {
        public static CloudConnector Connect()
        {
            return new CloudConnector();
        }
    }
}
