using Esir.Api;
using Esir.Api.User;

namespace Esir.Core;

/// <summary>
/// Users of the program: creating, logging in, listing, updating and deleting them.
/// </summary>
public interface IUserService
{
    Task CreateUser(User user);
    Task<AppUser> Login(UserDTO appUser);
    Task<List<UserDTO>> GetUsers(UserFilters filters);
    Task<List<UserDTO>> GetAllUsers();
    Task<UserDTO> GetUserByName(string usernme);
    Task UpdateUser(UserDTO user);
    Task DeleteUser(int id);
    Task<bool> CheckIfUserExists(string username);
}
