/*
 * One donation: who gave how much, to which destination, when and of which type, with a phone and
 * a receipt number; only Notes may be null.
 */
namespace QuranTeachingApp.Models;

public class Donation
{
    public int DonationID { get; set; }
    public string DonorName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Destination { get; set; } = string.Empty;
    public DateTime DonationDate { get; set; }
    public string DonationType { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string ReceiptNumber { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
