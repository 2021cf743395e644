/*
 * Tests sign-in, password changes and page permissions on a database set up by TempDatabase.
 * AuthService is one shared Instance, so each test first signs out, and the tests add users
 * directly through a QuranDbContext, with hashes from AuthService.HashPassword.
 */
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;

namespace QuranTeachingApp.Tests;

public class AuthServiceTests : TempDatabase
{
    private readonly AuthService _auth = AuthService.Instance;

    public AuthServiceTests()
    {
        // CurrentUser lives on the shared singleton, so without this step a user signed in by an
        // earlier test would still be signed in here.
        _auth.Logout();
    }

    [Fact]
    public async Task TheFirstAdministratorSignsInAndLastLoginIsStored()
    {
        await _auth.EnsureAdministratorAsync();

        Assert.True(await _auth.LoginAsync("admin", "admin123"));

        Assert.Equal("admin", _auth.CurrentUser!.Username);
        Assert.True(_auth.CurrentUser.IsAdmin);
        using var context = new QuranDbContext();
        // A fresh context reads LastLogin back from the database, which shows that LoginAsync
        // saved it.
        Assert.NotNull((await context.Users.FindAsync(_auth.CurrentUser.UserID))!.LastLogin);
    }

    [Fact]
    public async Task AWrongPasswordAndAnInactiveUserAreRefused()
    {
        await AddUser("teacher1", "secret1", isActive: true);
        await AddUser("former", "secret2", isActive: false);

        Assert.False(await _auth.LoginAsync("teacher1", "wrong"));
        Assert.False(await _auth.LoginAsync("former", "secret2"));
        // The three refusals are a wrong password, an inactive account with its right password,
        // and an unknown username.
        Assert.False(await _auth.LoginAsync("nobody", "secret1"));

        // A refused login leaves CurrentUser as it was, and the constructor cleared it, so it is
        // still null.
        Assert.Null(_auth.CurrentUser);
    }

    [Fact]
    public async Task AfterChangingThePasswordOnlyTheNewOneSignsIn()
    {
        var userId = await AddUser("teacher1", "oldpass", isActive: true);

        Assert.True(await _auth.ChangePasswordAsync(userId, "newpass"));
        // No user has an id 100 above the new one, so ChangePasswordAsync answers false.
        Assert.False(await _auth.ChangePasswordAsync(userId + 100, "newpass"));

        Assert.False(await _auth.LoginAsync("teacher1", "oldpass"));
        Assert.True(await _auth.LoginAsync("teacher1", "newpass"));
    }

    [Fact]
    public async Task APageIsOpenToAdminsAndToRolesWithCanViewOnIt()
    {
        await _auth.EnsureAdministratorAsync();
        var userId = await AddUser("teacher1", "secret1", isActive: true);
        using (var context = new QuranDbContext())
        {
            // The personal role that UserDialog makes: Students may be viewed, Reports only edited.
            var role = new Role { RoleName = $"صلاحيات_{userId}" };
            context.UserRoles.Add(new UserRole { UserID = userId, Role = role });
            context.RolePermissions.AddRange(
                new RolePermission { Role = role, PermissionID = PermissionId(context, "StudentsPage"), CanView = true },
                new RolePermission { Role = role, PermissionID = PermissionId(context, "ReportsPage"), CanEdit = true });
            await context.SaveChangesAsync();
        }

        // Nobody is signed in yet, so even a page that the role may view is refused.
        Assert.False(await _auth.CanAccessPageAsync("StudentsPage"));

        await _auth.LoginAsync("teacher1", "secret1");
        Assert.True(await _auth.CanAccessPageAsync("StudentsPage"));
        // ReportsPage has a row with CanEdit but without CanView, so it stays closed; SettingsPage
        // has no row at all.
        Assert.False(await _auth.CanAccessPageAsync("ReportsPage"));
        Assert.False(await _auth.CanAccessPageAsync("SettingsPage"));

        await _auth.LoginAsync("admin", "admin123");
        // Signing in as admin replaces CurrentUser, and IsAdmin opens the page without any role.
        Assert.True(await _auth.CanAccessPageAsync("SettingsPage"));
    }

    private static int PermissionId(QuranDbContext context, string pageName) =>
        context.Permissions.Single(p => p.PageName == pageName).PermissionID;

    private static async Task<int> AddUser(string username, string password, bool isActive)
    {
        using var context = new QuranDbContext();
        var user = new User
        {
            Username = username,
            FullName = username,
            PasswordHash = AuthService.HashPassword(password),
            IsActive = isActive
        };
        context.Users.Add(user);
        await context.SaveChangesAsync();
        return user.UserID;
    }
}
