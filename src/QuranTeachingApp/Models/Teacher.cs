/*
 * A teacher with English and optional Arabic names, contact details, a specialization and the
 * classes they teach; ToString makes a list of teachers show the full English name.
 */
namespace QuranTeachingApp.Models;

public class Teacher
{
    public int TeacherID { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? FirstNameArabic { get; set; }
    public string? LastNameArabic { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    /// <summary>
    /// The English tag of the specialization ("Tajweed", "Memorization", ...; "General" by default).
    /// </summary>
    public string? Specialization { get; set; }
    public string? SpecializationArabic { get; set; }
    /// <summary>
    /// HireDate and CreatedDate both default to the local time at construction, so a hire date that
    /// is never set becomes the moment the object was made.
    /// </summary>
    public DateTime HireDate { get; set; } = DateTime.Now;
    public bool IsActive { get; set; } = true;
    public DateTime CreatedDate { get; set; } = DateTime.Now;
    public string? PhotoPath { get; set; }

    public ICollection<Class> Classes { get; set; } = new List<Class>();

    public string FullName => $"{FirstName} {LastName}".Trim();

    public override string ToString() => FullName;
}
