/*
 * Defines a pluggable logging backend, where a Logger takes a level, a lazily built message, an
 * optional exception and format arguments, and returns a bool.
 */
using System;

namespace PriraTor.Server.Web.Logging
{
    public delegate bool Logger(LogLevel logLevel, Func<string> messageFunc, Exception exception = null,
        params object[] formatParameters);

    public interface ILogProvider
    {
        Logger GetLogger(string name);
        IDisposable OpenNestedContext(string message);
        IDisposable OpenMappedContext(string key, object value, bool destructure = false);
    }
}
