/*
 * A key with an optional value and an optional category.
 */
namespace QuranTeachingApp.Models;

public class Setting
{
    public int SettingID { get; set; }
    public string SettingKey { get; set; } = string.Empty;
    public string? SettingValue { get; set; }
    public string? Category { get; set; }
}
