/*
 * A named role whose RolePermissions rows say which pages its users may view, add to, edit or
 * delete from.
 */
namespace QuranTeachingApp.Models;

public class Role
{
    public int RoleID { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;

    public ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
}
