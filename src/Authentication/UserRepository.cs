/*
 * Keeps users in memory keyed by username, compared case-insensitively under the invariant
 * culture, so "Admin" and "admin" name the same entry.
 */
using System;
using System.Collections.Generic;

namespace PriraTor.Server.Web.Authentication
{
    public class UserRepository
    {
        private readonly Dictionary<string, User> _users;

        public UserRepository()
        {
            _users = new Dictionary<string, User>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Dictionary.Add throws when username is null or when a user with that name, ignoring
        /// case, is already stored.
        /// </summary>
        public void AddUser(string username, UserRoles role, string password)
        {
            _users.Add(username, new User()
            {
                Username = username,
                Role = role,
                Password = password
            });
        }

        /// <summary>
        /// Returns null for an unknown name, while a null username makes TryGetValue throw.
        /// </summary>
        public User FindUser(string username)
        {
            if (_users.TryGetValue(username, out var user))
            {
                return user;
            }

            return null;
        }
    }
}
