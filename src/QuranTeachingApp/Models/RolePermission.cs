/*
 * Links one role to one page Permission with four flags; CanAccessPageAsync reads only CanView, so
 * a row with just CanEdit does not open the page.
 */
namespace QuranTeachingApp.Models;

public class RolePermission
{
    public int RolePermissionID { get; set; }
    public int RoleID { get; set; }
    public Role Role { get; set; } = null!;
    public int PermissionID { get; set; }
    public Permission Permission { get; set; } = null!;
    public bool CanView { get; set; }
    public bool CanAdd { get; set; }
    public bool CanEdit { get; set; }
    public bool CanDelete { get; set; }
}
