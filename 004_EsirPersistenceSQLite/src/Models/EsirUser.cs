namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// A stored user; Password holds the salted hash (or, for one set before, the MD5 hash as
/// uppercase hex), Role is "admin" or "user".
/// </summary>
public class EsirUser
{
    public int Id { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    public string? Name { get; set; }

    public string? OperatorCode { get; set; }

    public bool Active { get; set; }

    public string? Role { get; set; }
}
