/*
 * Lists zakat collection records newest first, optionally narrowed to one type chosen in a combo
 * box whose first entry means "all". Add and edit go through ZakatDialog, and delete removes the
 * record in its own context; each reloads the grid afterwards. A receipt can be printed for the
 * record whose id is in a button's Tag, or otherwise for the selected row. The full report and the
 * CSV export both read back whatever list the grid currently holds, so they follow the active
 * filter. Every database step opens and disposes its own QuranDbContext.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuranTeachingApp.Views.Pages
{
    public partial class ZakatPage : Page
    {
        public ZakatPage()
        {
            InitializeComponent();
            InitializeFilters();
            Loaded += ZakatPage_Loaded;
        }

        /// <summary>
        /// Index 0 holds the all-types label, and the Arabic name of each ZakatTypes entry follows
        /// it in order. LoadZakat depends on index 0 meaning "no filter".
        /// </summary>
        private void InitializeFilters()
        {
            var types = new List<string> { "الكل" };
            types.AddRange(ZakatCollection.ZakatTypes.Select(z => z.Arabic));
            CmbZakatType.ItemsSource = types;
            CmbZakatType.SelectedIndex = 0;
        }

        private async void ZakatPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadZakat();
        }

        private async Task LoadZakat()
        {
            try
            {
                using var context = new QuranDbContext();
                
                var query = context.ZakatCollections.AsQueryable();
                
                // Any index above 0 filters by type. The match compares the stored ZakatType with
                // the Arabic display text, so only records whose stored value equals that text are
                // shown.
                if (CmbZakatType.SelectedIndex > 0)
                {
                    // The value is copied into a local so the query captures it as a parameter
                    // instead of reading the combo box.
                    var selectedType = CmbZakatType.SelectedItem?.ToString();
                    query = query.Where(z => z.ZakatType == selectedType);
                }
                
                var zakat = await query
                    .OrderByDescending(z => z.CollectionDate)
                    .ToListAsync();

                // This is always a List<ZakatCollection>, which the print-report and CSV handlers
                // cast back to.
                ZakatDataGrid.ItemsSource = zakat;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading zakat");
                MessageBox.Show($"خطأ في تحميل الزكاة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadZakat();
        }

        private async void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            await LoadZakat();
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ZakatDialog();
            if (dialog.ShowDialog() == true)
            {
                await LoadZakat();
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (ZakatDataGrid.SelectedItem is ZakatCollection zakat)
            {
                // The selected entity is passed as is. It came from a context that is already
                // disposed, so it is no longer tracked.
                var dialog = new ZakatDialog(zakat);
                if (dialog.ShowDialog() == true)
                {
                    await LoadZakat();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار زكاة للتعديل", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (ZakatDataGrid.SelectedItem is ZakatCollection zakat)
            {
                var result = MessageBox.Show($"هل أنت متأكد من حذف زكاة {zakat.ContributorName}؟", "تأكيد الحذف", 
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // The record is looked up again in a new context because the grid's
                        // instance belongs to a disposed one. If it no longer exists, nothing is
                        // removed and no message appears.
                        var dbZakat = await context.ZakatCollections.FindAsync(zakat.ZakatID);
                        if (dbZakat != null)
                        {
                            context.ZakatCollections.Remove(dbZakat);
                            await context.SaveChangesAsync();
                            await LoadZakat();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting zakat");
                        MessageBox.Show($"خطأ في الحذف: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void BtnPrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            ZakatCollection? zakat = null;
            
            // A Tag on the sending button takes priority over the grid selection. For example, a
            // Tag of "12" gives id 12 and FindAsync(12). If no record has that id, zakat stays
            // null and the "select a record" warning is shown.
            if (sender is Button btn && btn.Tag != null)
            {
                // A failure of Convert.ToInt32 or the lookup is shown here, since it would
                // otherwise escape this async void handler.
                try
                {
                    var zakatId = Convert.ToInt32(btn.Tag);
                    using var context = new QuranDbContext();
                    zakat = await context.ZakatCollections.FindAsync(zakatId);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error loading zakat for receipt");
                    MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else if (ZakatDataGrid.SelectedItem is ZakatCollection selectedZakat)
            {
                // Without a Tag, the grid's own instance is used directly, with no new query.
                zakat = selectedZakat;
            }

            if (zakat != null)
            {
                try
                {
                    var doc = await PrintService.CreateZakatReceiptDocument(zakat);
                    var preview = new PrintPreviewDialog(doc);
                    preview.ShowDialog();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error printing zakat receipt");
                    MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار زكاة للطباعة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The direct cast matches what LoadZakat assigns. Any other sequence of
                // ZakatCollection is copied to a list, and a null ItemsSource yields null, which
                // leads to the warning.
                var zakatList = ZakatDataGrid.ItemsSource as List<ZakatCollection> 
                    ?? (ZakatDataGrid.ItemsSource as IEnumerable<ZakatCollection>)?.ToList();

                if (zakatList == null || !zakatList.Any())
                {
                    MessageBox.Show("لا يوجد زكاة للطباعة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var doc = await PrintService.CreateZakatReportDocument(zakatList);
                var preview = new PrintPreviewDialog(doc);
                preview.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing zakat report");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reading the grid's list rather than querying again means the export contains
                // exactly the rows on screen under the current filter.
                var zakatList = ZakatDataGrid.ItemsSource as List<ZakatCollection> 
                    ?? (ZakatDataGrid.ItemsSource as IEnumerable<ZakatCollection>)?.ToList();

                if (zakatList == null || !zakatList.Any())
                {
                    MessageBox.Show("لا يوجد زكاة للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var headers = new[] { "الرقم", "اسم المزكي", "المبلغ", "النوع", "تاريخ التحصيل", "حالة التوزيع", "رقم الوصل", "ملاحظات" };
                // Each array follows the header order. Amount uses "N2" in the current culture, so
                // 1234.5 becomes "1,234.50" under English settings. The date is fixed as
                // yyyy-MM-dd, and a null Notes becomes an empty cell.
                var rows = zakatList.Select(z => new[]
                {
                    z.ZakatID.ToString(),
                    z.ContributorName,
                    z.Amount.ToString("N2"),
                    z.ZakatType,
                    z.CollectionDate.ToString("yyyy-MM-dd"),
                    z.DistributionStatus,
                    z.ReceiptNumber,
                    z.Notes ?? ""
                }).ToList();

                CsvExportHelper.ExportToCsv(headers, rows, "الزكاة");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting zakat to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // When the page is not hosted in a navigation container, NavigationService is null:
            // the comparison with true fails, and the null-conditional Navigate in the else branch
            // does nothing.
            if (NavigationService?.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
            else
            {
                // With no journal entry to return to, a new FinancePage is created as the fallback
                // destination.
                NavigationService?.Navigate(new FinancePage());
            }
        }
    }
}
