/*
 * Exposes user login and user administration over HTTP, with routes built from controller and
 * action name (for example POST User/Login). Each action passes its body to the injected
 * IUserService and, when the call completes, answers 200 with whatever the service returns, so
 * login and storage rules live in that service.
 */
using Esir.Api;
using Esir.Api.User;
using Esir.Core;
using Microsoft.AspNetCore.Mvc;

namespace Esir.Server.Controllers;

[Route("[controller]/[action]")]
[ApiController]
public class UserController : ControllerBase
{
    private readonly IUserService _UserService;

    public UserController(IUserService userService)
    {
        _UserService = userService;
    }

    [HttpPost]
    public async Task<ActionResult<AppUser>> Login([FromBody] User user)
    {
        // Only Username and Password are copied into the UserDTO handed to the service, so any
        // other field posted in User is dropped.
        return Ok(await _UserService.Login(new UserDTO { Username = user.Username, Password = user.Password }));
    }

    [HttpPost]
    public async Task<IActionResult> CreateUser([FromBody] User user)
    {
        await _UserService.CreateUser(user);
        return Ok();
    }

    [HttpPost]
    public async Task<ActionResult<List<UserDTO>>> GetUsers([FromBody] UserFilters filters)
    {
        return Ok(await _UserService.GetUsers(filters));
    }

    [HttpGet]
    public async Task<ActionResult<List<UserDTO>>> GetAllUsers()
    {
        return Ok(await _UserService.GetAllUsers());
    }

    /// <summary>
    /// The body must be a bare JSON string such as "name", not an object with a username property.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult<UserDTO>> GetUserByName([FromBody] string username)
    {
        return Ok(await _UserService.GetUserByName(username));
    }

    [HttpPost]
    public async Task<IActionResult> UpdateUser([FromBody] UserDTO user)
    {
        await _UserService.UpdateUser(user);
        return Ok();
    }

    [HttpPost]
    public async Task<IActionResult> DeleteUser([FromBody] int id)
    {
        await _UserService.DeleteUser(id);
        return Ok();
    }
}
