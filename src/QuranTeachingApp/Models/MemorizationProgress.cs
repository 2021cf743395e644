/*
 * A student's memorization record for one surah, with its juz, the ayahs and percentage memorized,
 * a status, and start and completion dates.
 */
using System.ComponentModel.DataAnnotations;

namespace QuranTeachingApp.Models;

public class MemorizationProgress
{
    /// <summary>
    /// The attribute is needed because the name ProgressID does not match EF Core's Id or
    /// MemorizationProgressID key convention.
    /// </summary>
    [Key]
    public int ProgressID { get; set; }
    public int StudentID { get; set; }
    public Student Student { get; set; } = null!;
    public int SurahNumber { get; set; }
    public string SurahName { get; set; } = string.Empty;
    public string? SurahNameArabic { get; set; }
    public int JuzNumber { get; set; }
    public string? AyahsMemorized { get; set; }
    public decimal CompletionPercentage { get; set; }
    /// <summary>
    /// "InProgress" or "Completed".
    /// </summary>
    public string Status { get; set; } = "InProgress";
    public DateTime StartDate { get; set; } = DateTime.Now;
    public DateTime? CompletionDate { get; set; }
}
