using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;

namespace QuranTeachingApp.Services;

/// <summary>
/// Sign-in, passwords and page permissions. It holds no WPF types, so the tests compile it.
/// </summary>
public class AuthService
{
    public static AuthService Instance { get; } = new();

    /// <summary>
    /// The signed-in user, or null when nobody is signed in.
    /// </summary>
    public User? CurrentUser { get; private set; }

    /// <summary>
    /// Signs in an active user whose password matches the stored hash, and stores the time in
    /// LastLogin. Otherwise answers false and leaves CurrentUser as it was.
    /// </summary>
    public async Task<bool> LoginAsync(string username, string password)
    {
        using var context = new QuranDbContext();
        var user = await context.Users.FirstOrDefaultAsync(u => u.Username == username);
        if (user == null || !user.IsActive || !BCrypt.Net.BCrypt.Verify(password, user.PasswordHash))
            return false;

        user.LastLogin = DateTime.Now;
        await context.SaveChangesAsync();
        CurrentUser = user;
        return true;
    }

    public void Logout()
    {
        CurrentUser = null;
    }

    public static string HashPassword(string password) => BCrypt.Net.BCrypt.HashPassword(password);

    public async Task<bool> ChangePasswordAsync(int userId, string newPassword)
    {
        using var context = new QuranDbContext();
        var user = await context.Users.FindAsync(userId);
        if (user == null)
            return false;

        user.PasswordHash = HashPassword(newPassword);
        await context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Whether the signed-in user may open the page with this name (UserDialog's page names): an
    /// admin may open every page, anyone else a page on which one of their roles has CanView.
    /// </summary>
    public async Task<bool> CanAccessPageAsync(string pageName)
    {
        var user = CurrentUser;
        if (user == null)
            return false;
        if (user.IsAdmin)
            return true;

        using var context = new QuranDbContext();
        return await context.UserRoles
            .Where(ur => ur.UserID == user.UserID)
            .SelectMany(ur => ur.Role.RolePermissions)
            .AnyAsync(rp => rp.CanView && rp.Permission.PageName == pageName);
    }

    /// <summary>
    /// A database without users gets the first administrator, admin / admin123, so that someone
    /// can sign in.
    /// </summary>
    public async Task EnsureAdministratorAsync()
    {
        using var context = new QuranDbContext();
        if (await context.Users.AnyAsync())
            return;

        context.Users.Add(new User
        {
            Username = "admin",
            FullName = "مدير النظام",
            PasswordHash = HashPassword("admin123"),
            IsAdmin = true,
            IsActive = true
        });
        await context.SaveChangesAsync();
    }
}
