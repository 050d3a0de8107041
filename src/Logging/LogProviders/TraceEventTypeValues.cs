/*
 * Finds System.Diagnostics.TraceEventType by reflection in the assembly that defines Uri and
 * caches its level values as integers, so callers can use trace levels without a compile-time
 * reference to the enum.
 */
using System;

#pragma warning disable 1591
namespace PriraTor.Server.Web.Logging.LogProviders
{
    internal static class TraceEventTypeValues
    {
        internal static readonly Type Type;

        internal static readonly int Verbose;
        internal static readonly int Information;
        internal static readonly int Warning;
        internal static readonly int Error;
        internal static readonly int Critical;

        static TraceEventTypeValues()
        {
            Type = typeof(Uri).Assembly.GetType("System.Diagnostics.TraceEventType");
            // When the type is absent, Type stays null and every level keeps the default of zero.
            if (Type == null)
            {
                return;
            }

            Verbose = (int)Enum.Parse(Type, "Verbose", false);
            Information = (int)Enum.Parse(Type, "Information", false);
            Warning = (int)Enum.Parse(Type, "Warning", false);
            Error = (int)Enum.Parse(Type, "Error", false);
            Critical = (int)Enum.Parse(Type, "Critical", false);
        }
    }
}
