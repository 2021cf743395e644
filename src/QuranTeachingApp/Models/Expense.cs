namespace QuranTeachingApp.Models;

public class Expense
{
    /// <summary>
    /// The expense categories: Key is stored in Category, Arabic in CategoryArabic, and Icon is
    /// shown before the Arabic text in the dialog.
    /// </summary>
    public static readonly List<(string Key, string Arabic, string Icon)> Categories = new()
    {
        ("Rent", "إيجار", "🏠"),
        ("Utilities", "كهرباء وماء", "💡"),
        ("Supplies", "لوازم ومصاحف", "📚"),
        ("Maintenance", "صيانة", "🔧"),
        ("Transport", "نقل", "🚌"),
        ("Food", "إطعام", "🍽️"),
        ("Other", "أخرى", "📌")
    };

    public int ExpenseID { get; set; }
    public string Category { get; set; } = "Other";
    public string CategoryArabic { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime ExpenseDate { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    public string ReceiptNumber { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
