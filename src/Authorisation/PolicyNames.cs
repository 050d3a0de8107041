/*
 * Names the string under which the admin-only authorisation policy is referenced.
 */
namespace PriraTor.Server.Web.Authorisation
{
    internal static class PolicyNames
    {
        public const string ADMIN_ONLY = "AdminOnly";
    }
}
