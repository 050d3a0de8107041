/*
 * These are the role claim values written into issued tokens, and GetRoleName chooses between
 * them.
 */
namespace PriraTor.Server.Web.Authorisation
{
    internal static class RoleNames
    {
        public const string ADMINISTRATOR = "Administrator";
        public const string USER = "User";
    }
}
