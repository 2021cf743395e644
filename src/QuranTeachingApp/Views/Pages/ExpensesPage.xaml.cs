/*
 * Shows expense records in a grid, filtered by a category chosen from a combo box, and lets the
 * user add, edit, delete, print and export them. The constructor fills the combo box with an "all"
 * entry at index 0, followed by each category's Arabic name. LoadExpenses reads the current
 * selection and queries through a new QuranDbContext each time, and the add, edit, delete, refresh
 * and filter-change handlers all end by calling it. The CSV export reads the grid's current rows,
 * while the print queries the database again.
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
    public partial class ExpensesPage : Page
    {
        public ExpensesPage()
        {
            InitializeComponent();
            InitializeFilters();
            Loaded += ExpensesPage_Loaded;
        }

        private void InitializeFilters()
        {
            // The "all" entry must stay at index 0, because LoadExpenses treats any index above 0
            // as a filter.
            var categories = new List<string> { "الكل" };
            // Takes the Arabic name of each Expense.Categories entry. This must be the same text
            // stored in CategoryArabic, because the filter compares the two strings for equality.
            categories.AddRange(Expense.Categories.Select(c => c.Arabic));
            
            CmbCategory.ItemsSource = categories;
            // Starting at index 0 means the first load is unfiltered.
            CmbCategory.SelectedIndex = 0;
        }

        private async void ExpensesPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadExpenses();
        }

        /// <summary>
        /// Builds the query from the combo box's selection at call time, sorts newest ExpenseDate
        /// first and replaces the grid's rows. Errors are logged and shown, not thrown, so the
        /// async void callers never see them.
        /// </summary>
        private async Task LoadExpenses()
        {
            try
            {
                using var context = new QuranDbContext();
                var query = context.Expenses.AsQueryable();

                // SelectedIndex is -1 when nothing is selected and 0 for the "all" entry; in both
                // cases no filter is applied.
                if (CmbCategory.SelectedIndex > 0)
                {
                    // Items are the strings from the categories list, so ToString returns the
                    // Arabic name itself. For example, index 2 gives the second entry of
                    // Expense.Categories.
                    var selectedCategory = CmbCategory.SelectedItem?.ToString();
                    // This is an exact string comparison run in the database, so any difference in
                    // the stored text means no match.
                    query = query.Where(e => e.CategoryArabic == selectedCategory);
                }

                var list = await query.OrderByDescending(e => e.ExpenseDate).ToListAsync();
                ExpensesDataGrid.ItemsSource = list;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading expenses");
                MessageBox.Show($"خطأ في تحميل المصروفات: {ex.Message}", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadExpenses();
        }

        /// <summary>
        /// LoadExpenses reads the combo box itself, so the event arguments are not needed here.
        /// </summary>
        private async void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            await LoadExpenses();
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ExpenseDialog();
            if (dialog.ShowDialog() == true)
            {
                await LoadExpenses();
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (ExpensesDataGrid.SelectedItem is Expense expense)
            {
                // Only a true dialog result reloads; cancelling or closing leaves the grid as it
                // is.
                var dialog = new ExpenseDialog(expense);
                if (dialog.ShowDialog() == true)
                {
                    await LoadExpenses();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار مصروف للتعديل", "تنبيه", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With no selected row, this click does nothing.
            if (ExpensesDataGrid.SelectedItem is Expense expense)
            {
                if (MessageBox.Show($"هل أنت متأكد من حذف مصروف {expense.CategoryArabic}؟", 
                    "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // Fetched again by key so that this context tracks the entity it removes;
                        // a null result skips the removal and the reload.
                        var dbExpense = await context.Expenses.FindAsync(expense.ExpenseID);
                        if (dbExpense != null)
                        {
                            context.Expenses.Remove(dbExpense);
                            await context.SaveChangesAsync();
                            // The reload keeps the current category filter, because LoadExpenses
                            // reads the combo box.
                            await LoadExpenses();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting expense");
                        MessageBox.Show($"خطأ في الحذف: {ex.Message}", "خطأ", 
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();
                // Reads every expense, newest first, with no category filter, so the printed
                // report can list rows the grid is currently hiding.
                var list = await context.Expenses.OrderByDescending(e => e.ExpenseDate).ToListAsync();
                var document = await PrintService.CreateExpenseReportDocument(list);
                new PrintPreviewDialog(document).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing expenses");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The rows come from the grid, so the export follows the current category filter.
                var items = ExpensesDataGrid.ItemsSource as List<Expense> ?? 
                           (ExpensesDataGrid.ItemsSource as IEnumerable<Expense>)?.ToList();
                if (items == null || !items.Any())
                {
                    MessageBox.Show("لا يوجد مصروفات للتصدير", "تنبيه", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                var headers = new[] { "الرقم", "الفئة", "الوصف", "المبلغ", "التاريخ", "طريقة الدفع", "رقم الفاتورة", "ملاحظات" };
                // Columns follow the header order, with the same N2 amount format and yyyy-MM-dd
                // date format as the donations export; a null Notes becomes an empty cell.
                var rows = items.Select(e => new[]
                {
                    e.ExpenseID.ToString(),
                    e.CategoryArabic,
                    e.Description,
                    e.Amount.ToString("N2"),
                    e.ExpenseDate.ToString("yyyy-MM-dd"),
                    e.PaymentMethod,
                    e.ReceiptNumber,
                    e.Notes ?? ""
                }).ToList();
                
                CsvExportHelper.ExportToCsv(headers, rows, "المصروفات");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting expenses to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Goes back when there is history, otherwise opens a new FinancePage; with no
            // navigation host the click does nothing.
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
