/*
 * Shows donation records in a grid and lets the user search, add, edit, delete, print and export
 * them. Each database action opens its own short-lived QuranDbContext, and LoadDonations is the
 * one path that refills the grid; the refresh, add, edit and delete handlers all call it after
 * their work. The grid's ItemsSource is the shared state: the report print and the CSV export read
 * the rows it holds rather than querying again, so they follow whatever load last filled it.
 * _loadVersion ties overlapping loads together, so that an older query that finishes late cannot
 * overwrite a newer one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;
using Serilog;

namespace QuranTeachingApp.Views.Pages
{
    public partial class DonationsPage : Page
    {
        /// <summary>
        /// Counts the loads started, so that only the latest one fills the grid.
        /// </summary>
        private int _loadVersion;

        public DonationsPage()
        {
            InitializeComponent();
            // Loaded can fire again each time the page re-enters the visual tree, for example
            // after navigating back, so the list is reloaded on each return.
            Loaded += DonationsPage_Loaded;
        }

        private async void DonationsPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadDonations();
        }

        /// <summary>
        /// Queries donations, filtered only when searchText has non-whitespace text, sorts them
        /// newest DonationDate first and sets them as the grid's rows. Null, empty or
        /// whitespace-only text means no filter. Errors are logged and shown in a message box
        /// instead of thrown, so the async void callers never see them.
        /// </summary>
        private async Task LoadDonations(string? searchText = null)
        {
            // The version is taken before the first await. For example, typing "a" then "ab"
            // starts versions 1 and 2; if version 1's query finishes last, it sees _loadVersion ==
            // 2 and returns without touching the grid.
            var version = ++_loadVersion;
            try
            {
                // The context is disposed when this method returns. Delete later looks the row up
                // again by DonationID in its own context rather than reusing the grid's object.
                using var context = new QuranDbContext();
                var query = context.Donations.AsQueryable();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // The filter is part of the query, so it runs in the database. A row matches
                    // when either the donor name or the receipt number contains the text.
                    query = query.Where(d => d.DonorName.Contains(searchText) || 
                                              d.ReceiptNumber.Contains(searchText));
                }

                var list = await query.OrderByDescending(d => d.DonationDate).ToListAsync();
                // A load started later has the newer search text, so this one's rows are dropped.
                if (version != _loadVersion) return;
                DonationsDataGrid.ItemsSource = list;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading donations");
                MessageBox.Show($"خطأ في تحميل التبرعات: {ex.Message}", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reloads with no search text, so every donation is listed, whatever SearchBox holds.
        /// </summary>
        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadDonations();
        }

        /// <summary>
        /// Runs a full database query on every keystroke, with no debounce. Loads can overlap, and
        /// only the last one started sets the grid.
        /// </summary>
        private async void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            await LoadDonations(SearchBox.Text);
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes. Only a true result triggers a reload;
            // cancelling or closing leaves the grid as it is.
            var dialog = new DonationDialog();
            if (dialog.ShowDialog() == true)
            {
                await LoadDonations();
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when no row is selected, so the pattern match fails and the
            // warning below is shown.
            if (DonationsDataGrid.SelectedItem is Donation donation)
            {
                var dialog = new DonationDialog(donation);
                if (dialog.ShowDialog() == true)
                {
                    await LoadDonations();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار تبرع للتعديل", "تنبيه", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With no selected row, this click does nothing.
            if (DonationsDataGrid.SelectedItem is Donation donation)
            {
                if (MessageBox.Show($"هل أنت متأكد من حذف تبرع {donation.DonorName}؟", 
                    "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // The row is fetched again by key, because Remove needs an entity that
                        // this context tracks. If the row is already gone, FindAsync returns null,
                        // and nothing is removed or reloaded.
                        var dbDonation = await context.Donations.FindAsync(donation.DonationID);
                        if (dbDonation != null)
                        {
                            context.Donations.Remove(dbDonation);
                            await context.SaveChangesAsync();
                            // The reload keeps the search text, so the grid, the print and the
                            // export still match what SearchBox holds.
                            await LoadDonations(SearchBox.Text);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting donation");
                        MessageBox.Show($"خطأ في الحذف: {ex.Message}", "خطأ", 
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void BtnPrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            // The donation comes from one of two places: a row button's Tag, in which case the
            // record is read fresh from the database, or else the grid's selected item.
            Donation? donation = null;
            
            // Try to get from button Tag first (for row buttons)
            if (sender is Button button && button.Tag != null)
            {
                // Tag is bound to the int DonationID, so Convert.ToInt32 gets an int back. A
                // failed lookup is shown here, since it would otherwise escape this async void
                // handler.
                try
                {
                    int donationId = Convert.ToInt32(button.Tag);
                    using var context = new QuranDbContext();
                    donation = await context.Donations.FindAsync(donationId);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error loading donation for receipt");
                    MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else if (DonationsDataGrid.SelectedItem is Donation selectedDonation)
            {
                donation = selectedDonation;
            }
            
            // Still null when there is no Tag and no selection, or when FindAsync found no row
            // with that ID; both cases end in the warning.
            if (donation != null)
            {
                try
                {
                    var document = await PrintService.CreateDonationReceiptDocument(donation);
                    new PrintPreviewDialog(document).ShowDialog();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error printing donation receipt");
                    MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار تبرع للطباعة", "تنبيه", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoadDonations sets ItemsSource to a List<Donation>, so the first cast normally
                // succeeds; the second covers any other IEnumerable<Donation>. The report
                // therefore covers exactly the rows currently loaded.
                var items = DonationsDataGrid.ItemsSource as List<Donation> ?? 
                           (DonationsDataGrid.ItemsSource as IEnumerable<Donation>)?.ToList();
                // items is null before any load has set ItemsSource, or when every load so far has
                // failed.
                if (items == null || !items.Any())
                {
                    MessageBox.Show("لا يوجد تبرعات للطباعة", "تنبيه", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                var document = await PrintService.CreateDonationsReportDocument(items);
                new PrintPreviewDialog(document).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing donations report");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var items = DonationsDataGrid.ItemsSource as List<Donation> ?? 
                           (DonationsDataGrid.ItemsSource as IEnumerable<Donation>)?.ToList();
                if (items == null || !items.Any())
                {
                    MessageBox.Show("لا يوجد تبرعات للتصدير", "تنبيه", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                var headers = new[] { "الرقم", "اسم المتبرع", "المبلغ", "الجهة المستفيدة", "التاريخ", "النوع", "رقم الوصل", "ملاحظات" };
                // Each row follows the header order. Amount uses N2, the current culture's grouped
                // number with two decimals (1234.5 becomes 1,234.50 under en-US), while dates use
                // the fixed yyyy-MM-dd form. A null Notes becomes an empty cell.
                var rows = items.Select(d => new[]
                {
                    d.DonationID.ToString(),
                    d.DonorName,
                    d.Amount.ToString("N2"),
                    d.Destination,
                    d.DonationDate.ToString("yyyy-MM-dd"),
                    d.DonationType,
                    d.ReceiptNumber,
                    d.Notes ?? ""
                }).ToList();
                
                CsvExportHelper.ExportToCsv(headers, rows, "التبرعات");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting donations to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Goes back when there is history; otherwise it navigates to a new FinancePage. If the
            // page is not hosted by a navigation host, NavigationService is null and the click
            // does nothing.
            if (NavigationService != null && NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                NavigationService?.Navigate(new FinancePage());
            }
        }
    }
}
