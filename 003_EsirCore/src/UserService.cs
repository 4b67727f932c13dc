/*
 * Creates, reads, updates and deletes users through the persistence service, and checks logins.
 * New and updated passwords are stored as salted PBKDF2 hashes. Login accepts either that form or
 * an older unsalted MD5 hex hash, and on success rewrites an MD5 hash into the salted form through
 * UpdateUser. Only an active user with a matching password gets an AppUser back.
 */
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
            // CheckIfUserExists returns true when no user has this name, so false here means the
            // name is taken.
            if (!await CheckIfUserExists(user.Username))
            {
                throw new Exception("Korisničko ime je zauzeto");
            }
            // Every created user gets the "user" role, and only the hash of the password is
            // stored.
            var userDTO = new UserDTO()
            {
                Username = user.Username,
                Active = user.Active,
                Name = user.Name,
                OperatorCode = user.OperatorCode,
                Role = "user",
                Password = HashPassword(user.Password)
            };
            await _PersistanceService.CreateUser(userDTO);
        }

    }

    public async Task<AppUser> Login(UserDTO appUser)
    {
        var user = await _PersistanceService.GetUser(appUser);
        // Unknown user, inactive user and wrong password all raise the same exception.
        if (user == null || !user.Active || !VerifyPassword(appUser.Password, user.Password))
        {
            throw new Exception("Korisniku nije dozvoljen pristup");
        }
        else
        {
            // A password still stored as an unsalted MD5 hash is stored salted from this login on.
            if (!user.Password.StartsWith(SaltedHashPrefix))
            {
                // The plain password is put back because UpdateUser hashes whatever Password
                // holds.
                user.Password = appUser.Password;
                await UpdateUser(user);
            }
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

    /// <summary>
    /// Password must be plain text, since it is hashed here; a null or empty one is passed on as
    /// is.
    /// </summary>
    public async Task UpdateUser(UserDTO user)
    {
        if (!String.IsNullOrEmpty(user.Password))
        {
            user.Password = HashPassword(user.Password);
        }
        await _PersistanceService.UpdateUser(user);
    }

    public async Task DeleteUser(int id)
    {
        await _PersistanceService.DeleteUser(id);
    }

    public async Task<bool> CheckIfUserExists(string username)
    {
        // True when the lookup returns null, i.e. when the name is free.
        return (await _PersistanceService.CheckIfUserExists(username)) == null;
    }

    private const string SaltedHashPrefix = "PBKDF2$";

    /// <summary>
    /// A salted PBKDF2 (SHA-256) hash, stored as "PBKDF2$salt$hash" in hex.
    /// </summary>
    private static string HashPassword(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        // A 16-byte salt and a 32-byte hash give, as uppercase hex, "PBKDF2$" followed by 32
        // characters, then "$" and 64 characters.
        return SaltedHashPrefix + Convert.ToHexString(salt) + "$" + Convert.ToHexString(DeriveHash(password, salt));
    }

    /// <summary>
    /// The iteration count of 100,000, SHA-256 and the 32-byte length must stay as they are, or
    /// stored hashes no longer verify.
    /// </summary>
    private static byte[] DeriveHash(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);

    /// <summary>
    /// Checks a password against a stored salted hash, or against an unsalted MD5 hash stored before.
    /// </summary>
    private bool VerifyPassword(string password, string storedHash)
    {
        if (storedHash == null || password == null)
        {
            return false;
        }
        if (!storedHash.StartsWith(SaltedHashPrefix))
        {
            return storedHash == GenerateMD5Hash(password);
        }
        // Splitting on '$' gives the prefix, the salt hex and the hash hex; FixedTimeEquals takes
        // time that does not depend on where the bytes differ.
        var parts = storedHash.Split('$');
        return CryptographicOperations.FixedTimeEquals(DeriveHash(password, Convert.FromHexString(parts[1])), Convert.FromHexString(parts[2]));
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
