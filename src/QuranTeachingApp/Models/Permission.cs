namespace QuranTeachingApp.Models;

/// <summary>
/// One row per page that a role can be given, by the page's class name (e.g. "StudentsPage").
/// </summary>
public class Permission
{
    public int PermissionID { get; set; }
    public string PageName { get; set; } = string.Empty;
}
