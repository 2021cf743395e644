namespace QuranTeachingApp.Models;

/// <summary>
/// A student's enrolment in a class. It has its own key, so the same pair can be removed and
/// added again before one SaveChanges.
/// </summary>
public class ClassStudent
{
    public int ClassStudentID { get; set; }
    public int ClassID { get; set; }
    public Class Class { get; set; } = null!;
    public int StudentID { get; set; }
    public Student Student { get; set; } = null!;
    public DateTime EnrollmentDate { get; set; } = DateTime.Now;
    public string Status { get; set; } = "Active";
}
