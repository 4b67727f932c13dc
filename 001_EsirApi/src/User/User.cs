namespace Esir.Api.User;

/// <summary>
/// A user as entered to log in or to be created.
/// </summary>
public class User
{
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? Name { get; set; }
    public string? OperatorCode { get; set; }
    public bool Active { get; set; }
}
