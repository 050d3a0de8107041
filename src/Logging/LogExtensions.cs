/*
 * Adds a Trace shorthand that logs a fixed message at the Trace level.
 */
namespace PriraTor.Server.Web.Logging
{
    internal static class LogExtensions
    {
        public static void Trace(this ILog logger, string message)
        {
            logger.Log(LogLevel.Trace, () => message);
        }
    }
}
