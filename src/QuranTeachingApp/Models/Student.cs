/*
 * A student with English and optional Arabic names, parent contact details, an address, medical
 * notes and a photo path; the name properties at the end are computed and have no setters.
 */
namespace QuranTeachingApp.Models;

public class Student
{
    public int StudentID { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? FirstNameArabic { get; set; }
    public string? LastNameArabic { get; set; }
    public DateTime? DateOfBirth { get; set; }
    /// <summary>
    /// The English tag "Male" or "Female", or empty when none was chosen.
    /// </summary>
    public string? Gender { get; set; }
    public DateTime EnrollmentDate { get; set; } = DateTime.Now;
    public string? CurrentLevel { get; set; }
    public string? ParentName { get; set; }
    public string? ParentNameArabic { get; set; }
    public string? ParentPhone { get; set; }
    public string? ParentEmail { get; set; }
    public string? Address { get; set; }
    public string? AddressArabic { get; set; }
    public string? MedicalNotes { get; set; }
    public string? PhotoPath { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime? LastModifiedDate { get; set; }

    /// <summary>
    /// Trim drops the space when one part is empty: FirstName "Ali" with an empty LastName gives
    /// "Ali", and both empty give an empty string.
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim();
    /// <summary>
    /// Null Arabic parts interpolate as empty text, so a student with no Arabic names yields an
    /// empty string rather than the word "null".
    /// </summary>
    public string FullNameArabic => $"{FirstNameArabic} {LastNameArabic}".Trim();
    public string FullNameEnglish => FullName;
}
