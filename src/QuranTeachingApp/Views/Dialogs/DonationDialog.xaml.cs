/*
 * Shows a modal form that creates a new donation, or edits one passed to the constructor. The
 * constructor copies the record into the controls. The save handler validates the input, loads or
 * adds the entity in a fresh database context, copies the controls back and saves. The window
 * closes with a true dialog result only after a successful save.
 */
using System;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class DonationDialog : Window
    {
        /// <summary>
        /// Null means create mode. Otherwise only its key and fields are read, and the object
        /// itself is not modified here.
        /// </summary>
        private readonly Donation? _existingDonation;

        public DonationDialog(Donation? donation = null)
        {
            InitializeComponent();
            _existingDonation = donation;
            // This is the default for a new entry; edit mode overwrites it below.
            DpDonationDate.SelectedDate = DateTime.Now;

            if (_existingDonation != null)
            {
                Title = "تعديل تبرع";
                TxtDonorName.Text = _existingDonation.DonorName;
                TxtAmount.Text = _existingDonation.Amount.ToString();
                TxtDestination.Text = _existingDonation.Destination;
                DpDonationDate.SelectedDate = _existingDonation.DonationDate;
                TxtPhone.Text = _existingDonation.Phone;
                TxtNotes.Text = _existingDonation.Notes ?? "";

                // The type is matched by displayed text. If no item matches, the combo keeps
                // whatever selection it already had.
                foreach (System.Windows.Controls.ComboBoxItem item in CmbDonationType.Items)
                {
                    if (item.Content?.ToString() == _existingDonation.DonationType)
                    {
                        CmbDonationType.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtDonorName.Text))
            {
                MessageBox.Show("الرجاء إدخال اسم المتبرع", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The text is parsed with the current culture, the same culture that ToString used to
            // fill the box, so an edited amount parses back. Empty text, "0" and "-5" are all
            // rejected.
            if (!decimal.TryParse(TxtAmount.Text, out decimal amount) || amount <= 0)
            {
                MessageBox.Show("الرجاء إدخال مبلغ صحيح", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using var db = new QuranDbContext();
                
                // With no item selected, the type falls back to a fixed default string.
                var donationType = (CmbDonationType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "نقدي";

                Donation donation;
                if (_existingDonation != null)
                {
                    // Reloads the row by key so this context tracks it. If the row is gone, the
                    // throw is reported below and the dialog stays open.
                    donation = await db.Donations.FindAsync(_existingDonation.DonationID) ?? throw new InvalidOperationException("السجل غير موجود، ربما تم حذفه");
                }
                else
                {
                    donation = new Donation();
                    // The number is generated only on creation, from the local clock to the
                    // second, so an edited donation keeps its original number.
                    donation.ReceiptNumber = $"DON-{DateTime.Now:yyyyMMddHHmmss}";
                    db.Donations.Add(donation);
                }

                donation.DonorName = TxtDonorName.Text;
                donation.Amount = amount;
                donation.Destination = TxtDestination.Text;
                // A cleared date picker saves the current time.
                donation.DonationDate = DpDonationDate.SelectedDate ?? DateTime.Now;
                donation.DonationType = donationType;
                donation.Phone = TxtPhone.Text;
                donation.Notes = TxtNotes.Text;

                await db.SaveChangesAsync();

                // This is reached only after the save succeeds. Any earlier throw lands in the
                // catch, and the form stays open with its input.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error saving donation");
                MessageBox.Show($"خطأ في الحفظ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
