namespace PriraTor.Server.Web.Authentication
{
    /// <summary>
    /// The roles (permission levels) a user can have.
    /// </summary>
    public enum UserRoles
    {
        User,

        /// <summary>
        /// Only this value maps to the administrator role name in issued tokens.
        /// </summary>
        Administrator,
    };
}
