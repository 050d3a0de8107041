/*
 * Extension wrappers that forward constructor and method lookup by parameter types to Type's
 * reflection API.
 */
using System;
using System.Reflection;

namespace PriraTor.Server.Web.Logging.LogProviders
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// The types must match the constructor's parameters in order, and an empty list selects
        /// the parameterless constructor.
        /// </summary>
        internal static ConstructorInfo GetConstructorPortable(this Type type, params Type[] types)
        {
            return type.GetConstructor(types);
        }

        internal static MethodInfo GetMethod(this Type type, string name, params Type[] types)
        {
            return type.GetMethod(name, types);
        }
    }
}
