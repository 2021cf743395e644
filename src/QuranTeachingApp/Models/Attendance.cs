namespace QuranTeachingApp.Models;

public class Attendance
{
    public int AttendanceID { get; set; }
    public int StudentID { get; set; }
    public Student Student { get; set; } = null!;
    public int ClassID { get; set; }
    public Class Class { get; set; } = null!;
    public DateTime AttendanceDate { get; set; }
    /// <summary>
    /// The text of LanguageService's StatusPresent, StatusAbsent, StatusExcused or StatusLate.
    /// </summary>
    public string? Status { get; set; }
    public int? MarkedByTeacherID { get; set; }
}
