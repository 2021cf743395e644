/*
 * A zakat or charity contribution: who gave how much, of which type and when, and how far it has
 * been distributed, with phone, receipt number and notes.
 */
using System.ComponentModel.DataAnnotations;

namespace QuranTeachingApp.Models;

public class ZakatCollection
{
    /// <summary>
    /// The zakat types. ZakatType stores the Arabic text.
    /// </summary>
    public static readonly List<(string Key, string Arabic)> ZakatTypes = new()
    {
        ("Wealth", "زكاة المال"),
        ("Fitr", "زكاة الفطر"),
        ("Sadaqah", "صدقة")
    };

    /// <summary>
    /// The three distribution states as Arabic texts, ordered from not yet distributed, through
    /// partly distributed, to fully distributed.
    /// </summary>
    public static readonly List<string> DistributionStatuses = new()
    {
        "لم يتم التوزيع",
        "تم التوزيع جزئياً",
        "تم التوزيع"
    };

    [Key]
    public int ZakatID { get; set; }
    public string ContributorName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string ZakatType { get; set; } = string.Empty;
    public DateTime CollectionDate { get; set; }
    public string DistributionStatus { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string ReceiptNumber { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
