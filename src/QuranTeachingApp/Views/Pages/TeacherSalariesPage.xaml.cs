/*
 * Shows teacher salary records in a grid, filtered by month and year, with add, edit, delete,
 * print, CSV export and back navigation. Every database action opens its own short-lived
 * QuranDbContext. Grid loads go through LoadSalaries, which reads the current filter selections
 * and binds the results newest payment first. The shared _loadVersion counter stops an older load
 * from replacing a newer one. Export writes what the grid holds, while printing queries all
 * salaries without the filters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QuranTeachingApp.Views.Dialogs;
using QuranTeachingApp.Services;

namespace QuranTeachingApp.Views.Pages
{
    public partial class TeacherSalariesPage : Page
    {
        /// <summary>
        /// Counts the loads started, so that only the latest one, with every filter set, fills the
        /// grid.
        /// </summary>
        private int _loadVersion;

        public TeacherSalariesPage()
        {
            InitializeComponent();
            InitializeFilters();
            Loaded += TeacherSalariesPage_Loaded;
        }

        /// <summary>
        /// Both filter lists put a no-filter entry at index 0, so a month's list index equals its
        /// month number: index 3 is March. This is why DateTime.Now.Month can select the current
        /// month directly, and why LoadSalaries can compare SelectedIndex with Month.
        /// </summary>
        private void InitializeFilters()
        {
            var months = new[] { "الكل", "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
                                  "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
            CmbMonth.ItemsSource = months;
            CmbMonth.SelectedIndex = DateTime.Now.Month;

            // The years run from 2020 through the year after the current one: for a current year N
            // the count is N - 2020 + 2, so N = 2021 gives 2020, 2021 and 2022. Inserting the
            // no-filter entry shifts every year by one, so the current year is found with IndexOf.
            var years = Enumerable.Range(2020, DateTime.Now.Year - 2020 + 2)
                .Select(y => y.ToString())
                .ToList();
            years.Insert(0, "الكل");
            CmbYear.ItemsSource = years;
            CmbYear.SelectedIndex = years.IndexOf(DateTime.Now.Year.ToString());
        }

        private async void TeacherSalariesPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadSalaries();
        }

        private async Task LoadSalaries()
        {
            // The version is taken before any await, so the check after the query tells whether a
            // later load has started since.
            var version = ++_loadVersion;
            try
            {
                using var context = new QuranDbContext();
                var query = context.TeacherSalaries.Include(s => s.Teacher).AsQueryable();

                if (CmbMonth.SelectedIndex > 0)
                    query = query.Where(s => s.Month == CmbMonth.SelectedIndex);

                if (CmbYear.SelectedIndex > 0)
                {
                    // The year comes from the selected text rather than the index. If parsing
                    // fails, the year filter is left off.
                    if (int.TryParse(CmbYear.SelectedItem?.ToString(), out int year))
                        query = query.Where(s => s.Year == year);
                }

                var salaries = await query.OrderByDescending(s => s.PaymentDate).ToListAsync();
                // A load started later has the newer filters, so this one's rows are dropped.
                if (version != _loadVersion) return;
                SalariesDataGrid.ItemsSource = salaries;
            }
            catch (Exception ex)
            {
                // A failure, even in a load already overtaken, is logged and shown, and the grid
                // keeps its previous rows.
                Log.Error(ex, "Error loading salaries");
                MessageBox.Show($"خطأ في تحميل الرواتب: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e) => await LoadSalaries();
        private async void Filter_Changed(object sender, SelectionChangedEventArgs e) => await LoadSalaries();

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new TeacherSalaryDialog();
            // The grid reloads only when the dialog returns true. A cancelled dialog leaves the
            // list as it is.
            if (dialog.ShowDialog() == true)
                await LoadSalaries();
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (SalariesDataGrid.SelectedItem is TeacherSalary salary)
            {
                var dialog = new TeacherSalaryDialog(salary);
                if (dialog.ShowDialog() == true)
                    await LoadSalaries();
            }
            else
            {
                MessageBox.Show("الرجاء اختيار راتب للتعديل", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (SalariesDataGrid.SelectedItem is TeacherSalary salary)
            {
                if (MessageBox.Show($"هل أنت متأكد من حذف راتب {salary.Teacher?.FullName}؟", 
                    "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // The grid row came from a context already disposed, so the record is
                        // found again by SalaryID. If it no longer exists, nothing is deleted and
                        // the grid is not reloaded.
                        var salaryToDelete = await context.TeacherSalaries.FindAsync(salary.SalaryID);
                        if (salaryToDelete != null)
                        {
                            context.TeacherSalaries.Remove(salaryToDelete);
                            await context.SaveChangesAsync();
                            await LoadSalaries();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting salary");
                        MessageBox.Show($"خطأ في الحذف: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();
                // Unlike the grid, printing ignores the month and year filters.
                var salaries = await context.TeacherSalaries.Include(s => s.Teacher).OrderByDescending(s => s.PaymentDate).ToListAsync();
                var doc = await PrintService.CreateSalaryListDocument(salaries);
                new PrintPreviewDialog(doc).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing salaries");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoadSalaries binds a List, so the first cast normally succeeds. The second cast
                // covers other enumerable sources.
                var salaries = SalariesDataGrid.ItemsSource as List<TeacherSalary> ?? (SalariesDataGrid.ItemsSource as IEnumerable<TeacherSalary>)?.ToList();
                if (salaries == null || !salaries.Any())
                {
                    MessageBox.Show("لا يوجد رواتب للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var headers = new[] { "الرقم", "المعلم", "الشهر", "السنة", "المبلغ", "تاريخ الدفع", "طريقة الدفع", "ملاحظات" };
                // Amount uses the current culture's N2 format, so 1500 becomes 1,500.00 under an
                // English culture. The date is always yyyy-MM-dd. A missing teacher, payment
                // method or note becomes an empty cell.
                var data = salaries.Select(s => new[] {
                    s.SalaryID.ToString(), s.Teacher?.FullName ?? "", s.MonthName, s.Year.ToString(),
                    s.Amount.ToString("N2"), s.PaymentDate.ToString("yyyy-MM-dd"), s.PaymentMethodArabic ?? "", s.Notes ?? ""
                }).ToList();

                CsvExportHelper.ExportToCsv(headers, data, "رواتب_المعلمين");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting salaries to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // With no back history, the page goes to FinancePage. If the page has no
            // NavigationService, neither branch does anything.
            if (NavigationService?.CanGoBack == true)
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
