/*
 * Holds account values as five plain strings; nothing here validates them, so any may be null or
 * empty.
 */
namespace ObneLin.Models
{
    public class AppleAccount
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string RealUserStatus { get; set; }
        
        public string UserId { get; set; }

    }
}
