/*
 * Links one user to one role; CanAccessPageAsync follows these rows on to the role's permissions.
 */
namespace QuranTeachingApp.Models;

public class UserRole
{
    public int UserRoleID { get; set; }
    public int UserID { get; set; }
    public User User { get; set; } = null!;
    public int RoleID { get; set; }
    public Role Role { get; set; } = null!;
}
