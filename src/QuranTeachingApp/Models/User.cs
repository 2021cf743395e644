/*
 * A sign-in account: AuthService checks the password against PasswordHash and lets in only active
 * users, IsAdmin opens every page, and any other page is reached through UserRoles.
 */
namespace QuranTeachingApp.Models;

public class User
{
    public int UserID { get; set; }
    public string Username { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    /// <summary>
    /// A salted hash from AuthService.HashPassword, never the password itself.
    /// </summary>
    public string PasswordHash { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public bool IsAdmin { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime? LastLogin { get; set; }

    public ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();
}
