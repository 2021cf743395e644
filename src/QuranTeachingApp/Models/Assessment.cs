/*
 * An assessment of one student by one teacher on a date, with four optional scores and two
 * optional feedback texts; AssessmentsPage loads it with Student and Teacher included.
 */
namespace QuranTeachingApp.Models;

public class Assessment
{
    public int AssessmentID { get; set; }
    public int StudentID { get; set; }
    public Student Student { get; set; } = null!;
    public int TeacherID { get; set; }
    public Teacher Teacher { get; set; } = null!;
    public DateTime AssessmentDate { get; set; }
    public decimal? TajweedScore { get; set; }
    public decimal? FluencyScore { get; set; }
    public decimal? MemorizationScore { get; set; }
    public decimal? OverallScore { get; set; }
    public string? Feedback { get; set; }
    public string? FeedbackArabic { get; set; }
}
