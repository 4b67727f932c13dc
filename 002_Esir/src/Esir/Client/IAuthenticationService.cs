/*
 * Signs users in and out, registers them, and exposes the current user.
 */
using Esir.Api.User;

namespace Esir.Client;

public interface IAuthenticationService
{
    AppUser? AppUser { get; }
    Task Initialize();
    Task LogIn(User userLogin);
    Task Register(User userToRegister);
    Task Logout();
}
