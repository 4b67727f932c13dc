using System.Security.Cryptography;
using System.Text;
using Esir.Api;
using Esir.Api.User;
using Esir.Core.Exceptions;

namespace Esir.Core;
public class UserService : IUserService
{
    private readonly IEsirPersistenceService _PersistanceService;

    public UserService(IEsirPersistenceService persistanceService)
    {
        _PersistanceService = persistanceService;
    }

    public async Task CreateUser(User user)
    {
        List<string> validationResult;
        if (!ModelValidator.IsValid(user, out validationResult))
        {
            throw new EsirValidationException(validationResult);
        }
        else
        {
            if (!await CheckIfUserExists(user.Username))
            {
                throw new Exception("Korisničko ime je zauzeto");
            }
            var userDTO = new UserDTO()
            {
                Username = user.Username,
                Active = user.Active,
                Name = user.Name,
                OperatorCode = user.OperatorCode,
                Role = "user",
                Password = GenerateMD5Hash(user.Password)
            };
            await _PersistanceService.CreateUser(userDTO);
        }

    }

    public async Task<AppUser> Login(UserDTO appUser)
    {
        appUser.Password = GenerateMD5Hash(appUser.Password);
        var user = await _PersistanceService.GetUser(appUser);
        if (user == null || !user.Active)
        {
            throw new Exception("Korisniku nije dozvoljen pristup");
        }
        else
        {
            return new AppUser
            {
                UserName = user.Username,
                Role = user.Role,
                OperatorCode = user.OperatorCode,
            };
        }


    }

    public async Task<List<UserDTO>> GetUsers(UserFilters filters)
    {
        return await _PersistanceService.GetUsers(filters);
    }
    public async Task<List<UserDTO>> GetAllUsers()
    {
        return await _PersistanceService.GetAllUsers();
    }
    public async Task<UserDTO> GetUserByName(string usernme)
    {
        return await _PersistanceService.GetUserByName(usernme);
    }

    public async Task UpdateUser(UserDTO user)
    {
        if (!String.IsNullOrEmpty(user.Password))
        {
            user.Password = GenerateMD5Hash(user.Password);
        }
        await _PersistanceService.UpdateUser(user);
    }

    public async Task DeleteUser(int id)
    {
        await _PersistanceService.DeleteUser(id);
    }

    public async Task<bool> CheckIfUserExists(string username)
    {
        return (await _PersistanceService.CheckIfUserExists(username)) == null;
    }

    private string GenerateMD5Hash(string password)
    {
        using (var md5 = MD5.Create())
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(password);
            byte[] hashBytes = md5.ComputeHash(inputBytes);
            return BitConverter.ToString(hashBytes).Replace("-", string.Empty);
        }
    }
}
