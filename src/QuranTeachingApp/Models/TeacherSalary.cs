/*
 * One month's salary paid to a teacher, with the month also shown by its Arabic name.
 */
using System.ComponentModel.DataAnnotations;

namespace QuranTeachingApp.Models;

public class TeacherSalary
{
    private static readonly string[] MonthNames =
    {
        "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
        "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر"
    };

    /// <summary>
    /// The attribute is needed because SalaryID does not follow EF Core's key naming convention.
    /// </summary>
    [Key]
    public int SalaryID { get; set; }
    public int TeacherID { get; set; }
    public Teacher Teacher { get; set; } = null!;
    /// <summary>
    /// 1 to 12.
    /// </summary>
    public int Month { get; set; }
    public int Year { get; set; }
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    public string PaymentMethodArabic { get; set; } = string.Empty;
    public string? Notes { get; set; }

    /// <summary>
    /// Month 3 gives MonthNames[2], the third name; a month outside 1 to 12, such as 0 or 13, is
    /// shown as its plain number.
    /// </summary>
    public string MonthName => Month >= 1 && Month <= 12 ? MonthNames[Month - 1] : Month.ToString();
    public string MonthYear => $"{MonthName} {Year}";
}
