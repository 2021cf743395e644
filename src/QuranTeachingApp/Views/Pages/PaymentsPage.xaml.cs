/*
 * Shows payments in a WPF grid and lets the user search, filter, add, edit, print and export them.
 * Each load, search or filter opens its own QuranDbContext and replaces the grid's ItemsSource
 * with a detached list, newest payment date first. LoadPayments is the shared reload path: it runs
 * on page load, on refresh and after the add or edit dialog returns true. Printing and export read
 * the selected row or the list the grid currently shows, so they follow the last search or filter.
 * Each handler logs its errors and shows them in a message box instead of rethrowing.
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
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace QuranTeachingApp.Views.Pages
{
    public partial class PaymentsPage : Page
    {
        public PaymentsPage()
        {
            InitializeComponent();
            // Data is fetched when the page raises Loaded, not in the constructor, so the
            // constructor can stay synchronous.
            Loaded += PaymentsPage_Loaded;
        }

        private async void PaymentsPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadPayments();
        }

        /// <summary>
        /// Returns true once the grid is filled. Returns false after an error has already been
        /// logged and shown, so callers only need to decide whether to add a success message.
        /// </summary>
        private async Task<bool> LoadPayments()
        {
            try
            {
                // A fresh context for each call is disposed when the try block ends. AsNoTracking
                // leaves the returned entities detached from it.
                using var context = new QuranDbContext();
                var payments = await context.Payments
                .Include(p => p.Student)
                .AsNoTracking()
                .OrderByDescending(p => p.PaymentDate)
                .ToListAsync();

                // The comparison uses the current time, not just the date. A Pending payment due
                // yesterday becomes Overdue, while one due later today stays Pending.
                var now = DateTime.Now;
                foreach (var payment in payments)
                {
                    if (payment.Status == "Pending" && payment.DueDate < now)
                    {
                        // Only the detached objects bound to the grid change; nothing is saved, so
                        // the stored status stays Pending.
                        payment.Status = "Overdue";
                        payment.StatusArabic = "متأخر";
                    }
                }

                // Clearing ItemsSource before assigning the new list makes the grid drop its old
                // rows before it binds the new ones.
                PaymentsDataGrid.ItemsSource = null;
                PaymentsDataGrid.ItemsSource = payments;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading payments");
                MessageBox.Show("خطأ في تحميل المدفوعات: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // LoadPayments catches and shows its own errors, so success is shown only when it
            // returns true.
            if (await LoadPayments())
                MessageBox.Show("تم تحديث قائمة المدفوعات بنجاح! ✅", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PaymentDialog();
            if (dialog.ShowDialog() == true)
            {
                // The task is discarded rather than awaited because this handler is not async and
                // LoadPayments reports its own errors.
                _ = LoadPayments();
            }
        }

        private async void BtnUpdateStatus_Click(object sender, RoutedEventArgs e)
        {
            if (PaymentsDataGrid.SelectedItem is Payment selectedPayment)
            {
                // The dialog receives the grid's detached Payment object. The grid reloads only
                // when the dialog returns true.
                var dialog = new PaymentDialog(selectedPayment);
                if (dialog.ShowDialog() == true)
                {
                    await LoadPayments();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار دفعة لتحديث حالتها", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void BtnPrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            if (PaymentsDataGrid.SelectedItem is Payment selectedPayment)
            {
                try
                {
                    var doc = await PrintService.CreatePaymentReceiptDocument(selectedPayment);
                    new PrintPreviewDialog(doc).ShowDialog();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error printing receipt");
                    MessageBox.Show("خطأ في طباعة الوصل: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار دفعة لطباعة وصلها", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void BtnPrintRowReceipt_Click(object sender, RoutedEventArgs e)
        {
            // The row button carries the payment ID in its Tag. The payment and its Student are
            // read again from the database instead of being taken from the grid, and no ID match
            // means nothing is shown.
            if (sender is Button btn && btn.Tag != null)
            {
                int paymentId = Convert.ToInt32(btn.Tag);
                try
                {
                    using var context = new QuranDbContext();
                    var payment = await context.Payments.Include(p => p.Student).FirstOrDefaultAsync(p => p.PaymentID == paymentId);
                    if (payment != null)
                    {
                        var doc = await PrintService.CreatePaymentReceiptDocument(payment);
                        new PrintPreviewDialog(doc).ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error printing receipt");
                    MessageBox.Show("خطأ في طباعة الوصل: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private async void BtnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The report uses the list currently bound, so it matches any active search or
                // filter. A List is used as is; any other Payment sequence is copied into a list.
                var payments = PaymentsDataGrid.ItemsSource as List<Payment> ?? (PaymentsDataGrid.ItemsSource as IEnumerable<Payment>)?.ToList();
                if (payments == null || !payments.Any())
                {
                    MessageBox.Show("لا يوجد مدفوعات للطباعة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var doc = await PrintService.CreatePaymentsReportDocument(payments);
                new PrintPreviewDialog(doc).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing payments report");
                MessageBox.Show("خطأ في الطباعة: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace-only text restores the full list through LoadPayments.
            if (string.IsNullOrWhiteSpace(SearchBox.Text))
            {
                await LoadPayments();
                return;
            }

            try
            {
                using var context = new QuranDbContext();
                // Both sides are lowered inside the query, so the match ignores case. Typing "12",
                // for example, keeps any payment whose receipt number, student first name or
                // student last name contains "12".
                var searchText = SearchBox.Text.ToLower();
                var query = context.Payments.Include(p => p.Student).Where(p =>
                p.Student!.FirstNameArabic.ToLower().Contains(searchText) ||
                p.Student.LastNameArabic.ToLower().Contains(searchText) ||
                p.ReceiptNumber.ToLower().Contains(searchText)).AsNoTracking();

                var payments = await query.OrderByDescending(p => p.PaymentDate).ToListAsync();

                PaymentsDataGrid.ItemsSource = null;
                PaymentsDataGrid.ItemsSource = payments;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error searching payments");
                MessageBox.Show("خطأ في البحث: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void CmbFilterStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection returns at once. The cast assumes every item in the combo box is a
            // ComboBoxItem.
            if (CmbFilterStatus.SelectedItem == null) return;
            var selectedTag = ((ComboBoxItem)CmbFilterStatus.SelectedItem).Tag?.ToString();

            try
            {
                using var context = new QuranDbContext();
                IQueryable<Payment> query = context.Payments.Include(p => p.Student);

                // The tag "All" skips filtering. Any other tag must equal the stored Status string
                // exactly.
                if (selectedTag != "All")
                {
                    query = query.Where(p => p.Status == selectedTag);
                }

                var payments = await query.AsNoTracking().OrderByDescending(p => p.PaymentDate).ToListAsync();
                PaymentsDataGrid.ItemsSource = null;
                PaymentsDataGrid.ItemsSource = payments;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error filtering payments");
                MessageBox.Show("خطأ في تصفية المدفوعات: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports what the grid currently shows, using the same list lookup as the report.
                var payments = PaymentsDataGrid.ItemsSource as List<Payment> ?? (PaymentsDataGrid.ItemsSource as IEnumerable<Payment>)?.ToList();
                if (payments == null || !payments.Any())
                {
                    MessageBox.Show("لا يوجد مدفوعات للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string[] headers = { "الرقم", "الطالب", "النوع", "المبلغ (دج)", "تاريخ الدفع", "تاريخ الاستحقاق", "الحالة", "رقم الوصل" };
                // Each row's strings follow the header order. Null text fields become empty
                // strings, amounts use N2 in the current culture, and dates use yyyy-MM-dd.
                var rows = payments.Select(p => new[]
                {
                p.PaymentID.ToString(),
                p.Student?.FullNameArabic ?? "",
                p.PaymentTypeArabic ?? "",
                p.Amount.ToString("N2"),
                p.PaymentDate.ToString("yyyy-MM-dd"),
                p.DueDate.ToString("yyyy-MM-dd"),
                p.StatusArabic ?? "",
                p.ReceiptNumber ?? ""
            }).ToList();

                // The helper receives the headers, the row arrays and a base file name.
                CsvExportHelper.ExportToCsv(headers, rows, "قائمة_المدفوعات");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting payments to CSV");
                MessageBox.Show("خطأ في التصدير: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
