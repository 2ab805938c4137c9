/*
 * A flat record of a user's id, name, email and a single role string, with no logic.
 */
using System.Web;

namespace IoT_Web.Models
{
    public class UsersWithRoles_ViewModel
    {
        public string UserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
    }
}
