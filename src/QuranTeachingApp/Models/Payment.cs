/*
 * A student fee payment in which type, status and method each keep an English tag with a matching
 * Arabic text beside it, and dates record when it was made, due, paid and created.
 */
namespace QuranTeachingApp.Models;

public class Payment
{
    public int PaymentID { get; set; }
    public int StudentID { get; set; }
    /// <summary>
    /// Student is declared nullable here, where most models use null!, so code that reads it must
    /// allow for null when the student was not loaded.
    /// </summary>
    public Student? Student { get; set; }
    /// <summary>
    /// "Monthly" or "Yearly".
    /// </summary>
    public string PaymentType { get; set; } = "Monthly";
    public string PaymentTypeArabic { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; }
    public DateTime DueDate { get; set; }
    public DateTime? PaidDate { get; set; }
    /// <summary>
    /// "Pending", "Paid" or "Overdue".
    /// </summary>
    public string Status { get; set; } = "Pending";
    public string StatusArabic { get; set; } = string.Empty;
    /// <summary>
    /// "Cash", "BankTransfer", "Check" or "Card".
    /// </summary>
    public string PaymentMethod { get; set; } = "Cash";
    public string PaymentMethodArabic { get; set; } = string.Empty;
    public string ReceiptNumber { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public DateTime CreatedDate { get; set; } = DateTime.Now;
    public string? CreatedBy { get; set; }
}
