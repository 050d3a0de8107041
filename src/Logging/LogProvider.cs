using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PriraTor.Server.Web.Logging
{
    internal static class LogProvider
    {
        /// <summary>
        /// Gets a logger named after the class whose code calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger()
        {
            return new TraceLog(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        /// <summary>
        /// Writes each message to System.Diagnostics.Trace with its level and the logger's name.
        /// </summary>
        private class TraceLog : ILog
        {
            private readonly string _name;

            public TraceLog(string name)
            {
                _name = name;
            }

            public bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                if (messageFunc == null)
                {
                    return true;
                }

                var message = formatParameters.Length == 0 ? messageFunc() : string.Format(messageFunc(), formatParameters);
                Trace.WriteLine($"{logLevel} {_name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
                return true;
            }
        }
    }
}
