/*
 * Holds a user's name, operator code and role.
 */
namespace Esir.Api.User
{
    public class AppUser
    {
        public string UserName { get; set; }
        public string OperatorCode { get; set; }

        public string Role { get; set; }

    }
}
