using System.Text.RegularExpressions;

namespace ObneLin.Helpers
{
    public static partial class Utility
    {
        /// <summary>
        /// An address is valid with one @, a name before it and a dotted domain after it, with no
        /// spaces, e.g. "mario.rossi@mail.example".
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
