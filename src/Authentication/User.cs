/*
 * Stores a user's password only as a PBKDF2-SHA256 hash of 100000 iterations and 32 bytes. The
 * hash uses a random 16-byte salt created for each instance, and password checks hash the
 * candidate with that same salt.
 */
using System.Security.Cryptography;

namespace PriraTor.Server.Web.Authentication
{
    public class User
    {
        private readonly byte[] _salt = RandomNumberGenerator.GetBytes(16);
        private byte[] _passwordHash;

        public string Username { get; set; }
        public UserRoles Role { get; set; }
        public string Password { set => _passwordHash = HashPassword(value); }

        /// <summary>
        /// A null on either side matches only a null on the other side; otherwise the two hashes
        /// are compared in constant time.
        /// </summary>
        public bool CheckPassword(string password)
        {
            var hash = HashPassword(password);
            return (hash == null || _passwordHash == null)
                ? hash == _passwordHash
                : CryptographicOperations.FixedTimeEquals(hash, _passwordHash);
        }

        private byte[] HashPassword(string password)
        {
            return (password == null)
                ? null
                : Rfc2898DeriveBytes.Pbkdf2(password, _salt, 100000, HashAlgorithmName.SHA256, 32);
        }
    }
}
