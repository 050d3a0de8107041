namespace PriraTor.Server.Web.Authentication
{
    public class User
    {
        public string Username { get; set; }
        public UserRoles Role { get; set; }
        public string Password { get; set; }

        public bool CheckPassword(string password)
        {
            return string.Equals(password, Password);
        }
    }
}
