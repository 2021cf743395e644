/*
 * Builds the finance dashboard. It loads amounts and row counts from four tables (donations,
 * zakat, expenses and teacher salaries) and shows income, outgoings, balance and counts. It then
 * fills a grid with the latest transactions from all four sources. The print and CSV export
 * handlers read their rows back from that grid's ItemsSource, so they only have data once a load
 * has finished. Each load opens and disposes its own database context, and the clickable tiles
 * navigate to the detail page for each source.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Serilog;

namespace QuranTeachingApp.Views.Pages
{
    public partial class FinancePage : Page
    {
        public FinancePage()
        {
            InitializeComponent();
            // WPF can raise Loaded more than once for a page, for example when it is navigated
            // back to, and each time the figures are reloaded from the database.
            Loaded += FinancePage_Loaded;
        }

        private async void FinancePage_Loaded(object sender, RoutedEventArgs e)
        {
            // This is an async void handler, but LoadFinancialSummary catches its own exceptions,
            // so nothing escapes to the dispatcher from here.
            await LoadFinancialSummary();
        }

        /// <summary>
        /// Income is donations plus zakat and outgoings are expenses plus salaries. For example,
        /// 1000 in donations, 500 in zakat, 300 in expenses and 800 in salaries give 1500 income,
        /// 1100 outgoings and a balance of 400. A negative balance is shown with a minus sign.
        /// </summary>
        private async Task LoadFinancialSummary()
        {
            try
            {
                using var context = new QuranDbContext();
                
                var currentMonth = DateTime.Now.Month;
                var currentYear = DateTime.Now.Year;

                // تحميل المبالغ من قاعدة البيانات أولاً ثم الحساب في الذاكرة
                var donations = await context.Donations.Select(d => d.Amount).ToListAsync();
                // An empty table yields an empty list, and Sum over it returns 0, so missing
                // records produce zero totals rather than an error.
                var allZakat = await context.ZakatCollections.Select(z => z.Amount).ToListAsync();
                var allExpenses = await context.Expenses.Select(e => e.Amount).ToListAsync();
                var allSalaries = await context.TeacherSalaries.Select(s => s.Amount).ToListAsync();

                // حساب المجاميع في الذاكرة
                decimal totalDonations = donations.Sum();
                decimal totalZakat = allZakat.Sum();
                decimal totalExpenses = allExpenses.Sum();
                decimal totalSalaries = allSalaries.Sum();

                Log.Information($"Financial Summary: Donations={totalDonations}, Zakat={totalZakat}, Expenses={totalExpenses}, Salaries={totalSalaries}");

                // الإجماليات
                decimal totalIncome = totalDonations + totalZakat;
                decimal totalExp = totalExpenses + totalSalaries;
                decimal balance = totalIncome - totalExp;

                // N2 prints two decimals with the current culture's group separator, so 1234.5 is
                // shown as "1,234.50" under an English culture.
                TotalIncomeText.Text = $"{totalIncome:N2} دج";
                TotalExpensesText.Text = $"{totalExp:N2} دج";
                BalanceText.Text = $"{balance:N2} دج";
                TotalZakatText.Text = $"{totalZakat:N2} دج";

                // عدد العمليات
                int salaryCount = await context.TeacherSalaries
                    .Where(s => s.Month == currentMonth && s.Year == currentYear)
                    .CountAsync();

                int donationCount = await context.Donations.CountAsync();
                int expenseCount = await context.Expenses.CountAsync();
                int zakatCount = await context.ZakatCollections.CountAsync();

                Log.Information($"Counts: Salaries={salaryCount}, Donations={donationCount}, Expenses={expenseCount}, Zakat={zakatCount}");

                SalaryCountText.Text = $"{salaryCount} راتب هذا الشهر";
                DonationCountText.Text = $"{donationCount} تبرع";
                ExpenseCountText.Text = $"{expenseCount} مصروف";
                ZakatCountText.Text = $"{zakatCount} زكاة";

                // آخر المعاملات
                await LoadRecentTransactions();
            }
            catch (Exception ex)
            {
                // If a step above throws, the fields it had already set keep their new values, and
                // any later fields keep whatever they showed before.
                Log.Error(ex, "Error loading financial summary");
                MessageBox.Show(
                    $"خطأ في تحميل البيانات المالية: {ex.Message}",
                    "خطأ",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// Takes the five newest rows from each source by that source's own date field, projects
        /// them into TransactionItem, and keeps the ten newest of the up to twenty combined. A
        /// single source can contribute at most five of those ten.
        /// </summary>
        private async Task LoadRecentTransactions()
        {
            try
            {
                using var context = new QuranDbContext();

                var donations = await context.Donations
                    .OrderByDescending(d => d.DonationDate)
                    .Take(5)
                    .Select(d => new TransactionItem
                    {
                        Date = d.DonationDate,
                        Type = "تبرع",
                        Description = d.DonorName,
                        Amount = $"+{d.Amount:N2} دج"
                    })
                    .ToListAsync();

                var expenses = await context.Expenses
                    .OrderByDescending(e => e.ExpenseDate)
                    .Take(5)
                    .Select(e => new TransactionItem
                    {
                        Date = e.ExpenseDate,
                        Type = e.CategoryArabic,
                        Description = e.Description,
                        Amount = $"-{e.Amount:N2} دج"
                    })
                    .ToListAsync();

                var salaries = await context.TeacherSalaries
                    .Include(s => s.Teacher)
                    .OrderByDescending(s => s.PaymentDate)
                    .Take(5)
                    .Select(s => new TransactionItem
                    {
                        Date = s.PaymentDate,
                        Type = "راتب",
                        Description = s.Teacher.FullName,
                        Amount = $"-{s.Amount:N2} دج"
                    })
                    .ToListAsync();

                var zakat = await context.ZakatCollections
                    .OrderByDescending(z => z.CollectionDate)
                    .Take(5)
                    .Select(z => new TransactionItem
                    {
                        Date = z.CollectionDate,
                        Type = z.ZakatType,
                        Description = z.ContributorName,
                        Amount = $"+{z.Amount:N2} دج"
                    })
                    .ToListAsync();

                // LINQ to Objects sorting is stable, so rows with equal dates keep the
                // concatenation order: donations, expenses, salaries, then zakat.
                var allTransactions = donations.Concat(expenses).Concat(salaries).Concat(zakat)
                    .OrderByDescending(t => t.Date)
                    .Take(10)
                    .ToList();

                // A List<TransactionItem> is stored here, and the print and export handlers depend
                // on this exact type in their pattern checks.
                RecentTransactionsGrid.ItemsSource = allTransactions;
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the grid keeps its previous items.
                Log.Error(ex, "Error loading recent transactions");
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refresh reruns the whole load, summary and recent transactions alike.
            await LoadFinancialSummary();
        }

        private void BtnSalaries_Click(object sender, MouseButtonEventArgs e)
        {
            // NavigationService is null when the page is not hosted in a navigation container, and
            // in that case the click does nothing.
            NavigationService?.Navigate(new TeacherSalariesPage());
        }

        private void BtnDonations_Click(object sender, MouseButtonEventArgs e)
        {
            NavigationService?.Navigate(new DonationsPage());
        }

        private void BtnExpenses_Click(object sender, MouseButtonEventArgs e)
        {
            NavigationService?.Navigate(new ExpensesPage());
        }

        private void BtnZakat_Click(object sender, MouseButtonEventArgs e)
        {
            NavigationService?.Navigate(new ZakatPage());
        }

        private async void BtnPrintTransactions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern check fails both when nothing has been loaded yet (null ItemsSource)
                // and when the loaded list is empty, and either case shows the warning.
                if (RecentTransactionsGrid.ItemsSource is not List<TransactionItem> transactions || !transactions.Any())
                {
                    MessageBox.Show(
                        "لا توجد معاملات للطباعة",
                        "تنبيه",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                    );
                    return;
                }

                // The document contains the same rows shown in the grid, at most ten.
                var document = await PrintService.CreateFinancialTransactionsDocument(transactions);
                var printDialog = new QuranTeachingApp.Views.Dialogs.PrintPreviewDialog(document);
                printDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing transactions");
                MessageBox.Show(
                    $"خطأ في الطباعة: {ex.Message}",
                    "خطأ",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        private void BtnExportTransactionsCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RecentTransactionsGrid.ItemsSource is not List<TransactionItem> transactions || !transactions.Any())
                {
                    MessageBox.Show(
                        "لا توجد معاملات للتصدير",
                        "تنبيه",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                    );
                    return;
                }

                // The header order matches the order of the four values in each row below.
                string[] headers = { "التاريخ", "النوع", "الوصف", "المبلغ" };
                var rows = transactions.Select(t => new string[]
                {
                    t.Date.ToString("yyyy-MM-dd"),
                    t.Type,
                    t.Description,
                    t.Amount
                }).ToList();

                CsvExportHelper.ExportToCsv(headers, rows, "المعاملات_المالية");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting transactions to CSV");
                MessageBox.Show(
                    $"خطأ في التصدير: {ex.Message}",
                    "خطأ",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }
    }

    // فئة المعاملات
    public class TransactionItem
    {
        public DateTime Date { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Amount holds formatted display text, not a number, so rows are ordered by Date only.
        /// </summary>
        public string Amount { get; set; } = string.Empty;
    }
}
