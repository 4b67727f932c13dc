namespace Esir.Api.User;

/// <summary>
/// A stored user with its id and role.
/// </summary>
public class UserDTO
{
    public int Id { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? Name { get; set; }
    public string? OperatorCode { get; set; }
    public string? Role { get; set; }
    public bool Active { get; set; }
}
