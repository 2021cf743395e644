/*
 * A class taught by one teacher, with its enrolments held as ClassStudent rows; ToString gives the
 * text that a list shows for it.
 */
namespace QuranTeachingApp.Models;

public class Class
{
    public int ClassID { get; set; }
    public string ClassName { get; set; } = string.Empty;
    public string? ClassNameArabic { get; set; }
    public int TeacherID { get; set; }
    public Teacher Teacher { get; set; } = null!;
    public int MaxStudents { get; set; }
    public string? Schedule { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime StartDate { get; set; } = DateTime.Now;

    public ICollection<ClassStudent> ClassStudents { get; set; } = new List<ClassStudent>();

    /// <summary>
    /// Prefers the Arabic name, and a null or empty ClassNameArabic falls back to ClassName.
    /// </summary>
    public override string ToString() =>
        !string.IsNullOrEmpty(ClassNameArabic) ? ClassNameArabic : ClassName;
}
