/*
 * A login and password pair stored in the Users table, keyed by Guid.
 */
using System;

namespace CALTANOR.Entities
{
    public class User
    {
        public Guid Id { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
