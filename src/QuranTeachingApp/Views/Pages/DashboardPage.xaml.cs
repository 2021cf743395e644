/*
 * Home page that shows a live clock with Gregorian and Hijri dates, the logged-in user, counts of
 * active students, teachers and classes, today's attendance rate, and overall income, expenses and
 * balance. It also offers shortcuts to other pages and a logout button. A DispatcherTimer redraws
 * the date and time every second, and the Loaded and Unloaded events start and stop it as the page
 * enters and leaves view. Each Loaded runs LoadStatistics, which opens one QuranDbContext and
 * passes it to LoadFinancialAnalytics. Errors while reading statistics are only logged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;

namespace QuranTeachingApp.Views.Pages
{
    /// <summary>
    /// Dashboard Page - Home screen with statistics
    /// </summary>
    public partial class DashboardPage : Page
    {
        /// <summary>
        /// Ticks once a second while the page is loaded; it is started in the constructor,
        /// stopped on Unloaded and started again on Loaded.
        /// </summary>
        private DispatcherTimer _timer;

        public DashboardPage()
        {
            // If any step throws, InitializeComponent included, the error is shown and the page is
            // left as far as it got, possibly with no timer; the null-conditional calls on _timer
            // allow for that.
            try
            {
                InitializeComponent();
                this.Loaded += DashboardPage_Loaded;
                this.Unloaded += DashboardPage_Unloaded;
                InitializeTimer();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error in DashboardPage constructor");
                MessageBox.Show($"Error loading Dashboard: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitializeTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            _timer.Start();
            // Filling the fields at once keeps them from staying blank until the first tick a
            // second later.
            UpdateDateTime(); // Initial call
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            UpdateDateTime();
        }

        private void UpdateDateTime()
        {
            var now = DateTime.Now;
            // Both texts use DateTime.Now, the local time, and HH gives a 24-hour clock, e.g.
            // 14:05:09.
            TxtCurrentTime.Text = now.ToString("HH:mm:ss");
            TxtCurrentDate.Text = now.ToString("yyyy/MM/dd");

            try
            {
                // HijriCalendar converts the same local moment and throws for dates outside its
                // supported range; the catch then leaves the Hijri field empty.
                System.Globalization.HijriCalendar hc = new System.Globalization.HijriCalendar();
                int hYear = hc.GetYear(now);
                int hMonth = hc.GetMonth(now);
                int hDay = hc.GetDayOfMonth(now);

                string[] hijriMonths = { "محرم", "صفر", "ربيع الأول", "ربيع الآخر", "جمادى الأولى", "جمادى الآخرة", "رجب", "شعبان", "رمضان", "شوال", "ذو القعدة", "ذو الحجة" };
                // GetMonth returns 1 to 12, so month 1 maps to index 0 of the names array.
                string monthName = hijriMonths[hMonth - 1];

                // The day is padded to two digits, e.g. day 5 prints as 05, followed by the month
                // name and the year.
                TxtHijriDate.Text = $"{hDay:00} {monthName} {hYear}";
            }
            catch
            {
                TxtHijriDate.Text = "";
            }
        }

        private void DashboardPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timer so it no longer updates this page after it leaves the view. Loaded
            // starts it again when the page comes back.
            _timer?.Stop();
        }

        private async void DashboardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restarts the timer that Unloaded stopped; the statistics below are read again
                // each time the page returns, not only the first time.
                _timer?.Start();

                // Update logged in user display
                var currentUser = AuthService.Instance.CurrentUser;
                // With no signed-in user, the label keeps its previous text.
                if (currentUser != null)
                {
                    TxtLoggedInUser.Text = $"المستخدم: {currentUser.FullName}";
                }

                await LoadStatistics();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error in DashboardPage_Loaded");
                MessageBox.Show($"Error loading statistics: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the user confirms with Yes.
            var result = MessageBox.Show("هل تريد تسجيل الخروج؟", "تأكيد", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                AuthService.Instance.Logout();

                // The login window is shown before the hosting window closes, so an application
                // that shuts down when its last window closes still has a window open.
                var mainWindow = Window.GetWindow(this);
                var loginWindow = new LoginWindow();
                loginWindow.Show();
                mainWindow?.Close();
            }
        }

        private async Task LoadStatistics()
        {
            try
            {
                // One context serves the counts here and the queries in LoadFinancialAnalytics,
                // and it is disposed only after both have finished.
                using var context = new QuranDbContext();

                // Active students, teachers and classes
                var totalStudents = await context.Students.CountAsync(s => s.IsActive);
                // Only active rows are counted; the queries run one after another because a
                // DbContext does not allow overlapping operations.
                var totalTeachers = await context.Teachers.CountAsync(t => t.IsActive);
                var totalClasses = await context.Classes.CountAsync(c => c.IsActive);

                TotalStudentsText.Text = totalStudents.ToString();
                TotalTeachersText.Text = totalTeachers.ToString();
                TotalClassesText.Text = totalClasses.ToString();

                // Today's attendance
                var today = DateTime.Today;
                // Rows with any status count toward the total, and only the StatusPresent text that
                // AttendancePage saves ("حاضر") counts as present. Example: 18 present out of 24 rows
                // gives 75.0%.
                var todayAttendance = await context.Attendances
                    .Where(a => a.AttendanceDate.Date == today)
                    .CountAsync();
                var presentToday = await context.Attendances
                    .Where(a => a.AttendanceDate.Date == today && a.Status == LanguageService.Instance.GetString("StatusPresent"))
                    .CountAsync();

                // Without this guard, a day with no attendance rows would divide 0.0 by 0 and
                // display NaN%.
                if (todayAttendance > 0)
                {
                    var percentage = (presentToday * 100.0) / todayAttendance;
                    TodayAttendanceText.Text = $"{percentage:F1}%";
                }
                else
                {
                    TodayAttendanceText.Text = "0%";
                }

                // Load Financial Data
                await LoadFinancialAnalytics(context);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the text blocks keep whatever they showed before.
                Serilog.Log.Error(ex, "Error loading dashboard statistics");
            }
        }

        private async Task LoadFinancialAnalytics(QuranDbContext context)
        {
            try
            {
                // Calculate Income: Donations + Zakat
                var donationAmounts = await context.Donations.Select(d => d.Amount).ToListAsync();
                // Each table's Amount column is loaded into memory in full, and the totals are
                // computed on the client.
                var zakatAmounts = await context.ZakatCollections.Select(z => z.Amount).ToListAsync();

                // Calculate Expenses: Regular Expenses + Teacher Salaries
                var expenseAmounts = await context.Expenses.Select(e => e.Amount).ToListAsync();
                var salaryAmounts = await context.TeacherSalaries.Select(s => s.Amount).ToListAsync();

                // An empty table yields an empty list, whose Sum is 0, so a missing category adds
                // nothing.
                var totalDonations = donationAmounts.Sum();
                var totalZakat = zakatAmounts.Sum();
                var totalExpenses = expenseAmounts.Sum();
                var totalSalaries = salaryAmounts.Sum();

                // Example: donations 1,000 plus zakat 500 give income 1,500; expenses 300 plus
                // salaries 700 give 1,000; the balance is 500, and it goes negative when spending
                // exceeds income.
                var totalIncome = totalDonations + totalZakat;
                var totalExpensesCombined = totalExpenses + totalSalaries;
                var balance = totalIncome - totalExpensesCombined;

                // Update UI
                TotalIncomeText.Text = $"{totalIncome:N2} دج";
                // N2 formats with two decimals and group separators of the current culture, e.g.
                // 1500 becomes 1,500.00 under an English culture, followed by a fixed suffix.
                TotalExpensesText.Text = $"{totalExpensesCombined:N2} دج";
                FinancialBalanceText.Text = $"{balance:N2} دج";
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error loading financial analytics");
            }
        }

        private void BtnAddStudent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Navigate to students page
                if (NavigationService != null)
                {
                    // NavigationService is null when no navigation host contains the page, and
                    // then the click does nothing; each click builds a new page instance.
                    NavigationService.Navigate(new StudentsPage());
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error navigating to students page");
                MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnMarkAttendance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Navigate to attendance page
                if (NavigationService != null)
                {
                    // Uses the same null guard as the students shortcut, and a fresh
                    // AttendancePage is built on each click.
                    NavigationService.Navigate(new AttendancePage());
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error navigating to attendance page");
                MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnViewReports_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Navigate to reports page
                if (NavigationService != null)
                {
                    // Navigates only when the page is hosted for navigation; otherwise the click
                    // has no effect.
                    NavigationService.Navigate(new ReportsPage());
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error navigating to reports page");
                MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
