/*
 * One lesson of a class, given by a teacher on a date, covering an optional surah and ayah range,
 * with a type, a length, objectives, homework and notes.
 */
namespace QuranTeachingApp.Models;

public class Lesson
{
    public int LessonID { get; set; }
    public int ClassID { get; set; }
    public Class Class { get; set; } = null!;
    public int TeacherID { get; set; }
    public Teacher Teacher { get; set; } = null!;
    public DateTime LessonDate { get; set; }
    public string? SurahName { get; set; }
    public string? SurahNameArabic { get; set; }
    public int? AyahStart { get; set; }
    public int? AyahEnd { get; set; }
    public string? LessonType { get; set; }
    public string? LessonTypeArabic { get; set; }
    /// <summary>
    /// Minutes.
    /// </summary>
    public int? Duration { get; set; }
    public string? Objectives { get; set; }
    public string? Homework { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// CreatedDate takes the local time when the object is built, not when it is saved.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.Now;
}
