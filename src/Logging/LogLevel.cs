/*
 * Severity levels, in increasing order from Trace to Fatal.
 */
namespace PriraTor.Server.Web.Logging
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
